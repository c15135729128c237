using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Logs;
using Cirrious.CrossCore;

namespace Beam.Common.Core.Connection.Bluetooth
{
	public class BluetoothConnection : IBluetoothConnection
	{
		private const string Tag = "BluetoothConnection";
		private readonly ILogger _logger;
		private readonly IBluetoothChannelFactory _factory;
		private readonly object _syncLocker = new object();
		private volatile IBluetoothChannel _channel;

		public BluetoothConnection(ILogger logger):this(logger, new DefaultBluetoothChannelFactory())
		{
		}

		public BluetoothConnection(ILogger logger, IBluetoothChannelFactory factory)
		{
			_factory = factory;
			_logger = logger;
		}

		public event EventHandler OnConnectionLost;

		public event EventHandler<CommunicationPackageEventArgs> OnReceivePacket;

		/// <summary>
		/// Throws if no channel is open, because _channel is null then.
		/// </summary>
		public DateTime LastReceivedPacketTime { get { return new DateTime(_channel.LastReceivedPacketTicks); } }

		public bool IsChannelOpen { get { return _channel != null; } }

		public bool OpenChannel(IBluetoothSocket socket, CancellationToken token)
		{
			_logger.Debug("BluetoothConnection -> Open Channel Start");
			// Detaches the handlers from the old channel first, so it can no longer raise packets
			// or lost-connection events, then closes it.
			UnSubscribeFromChannelEvents(_channel);
			Close();
			if (socket == null || token.IsCancellationRequested)
			{
				// A null socket or an already cancelled token returns false and leaves no channel
				// in place.
				return false;
			}
			try
			{
				lock (_syncLocker)
				{
					_channel = _factory.Get(_logger);
					// Subscribed before the read loop starts, so a packet already waiting on the
					// socket is not raised before anyone listens.
					SubscribeForChannelEvents(_channel);
					// Channel is based on its own thread so we don't have to worry about syncing with calling thread here
					_channel
					// This continuation is executed only when the task is faulted
					.Open(socket, token)
					.ContinueWith(t =>
								  {
                                      t.Exception?.Handle(ex =>
									                          {
										                          // Cancellation is expected, so it is marked as handled
										                          // without logging; any other exception is logged
										                          if (ex is TaskCanceledException)
										                          {
											                          return true;
										                          }
										                          _logger.Error(ex, "Error when reading data from the Bluetooth channel");
										                          return true;
									                          });
								  }, TaskContinuationOptions.OnlyOnFaulted);
				}
			}
			catch (Exception exc)
			{
				_logger.Error(exc, "BluetoothConnection -> Failed to open channel...");
				return false;
			}
			_logger.Debug("BluetoothConnection -> Open Channel End");
			return true;
		}

		public Task WriteAsync(Packet command)
		{
			return WriteAsync(command, CancellationToken.None);
		}

		public Task WriteAsync(Packet command, CancellationToken token)
		{
			lock (_syncLocker)
			{
			    // The packet is serialized before the null check, so a packet that cannot be
			    // serialized fails even with no channel.
			    var bytes = SerializeManager.Serialize(command);
				// When channel is not established, simply return
				if (_channel == null)
				{
					// With no channel, the write reports success and sends nothing.
					return Task.FromResult(true);
				}
				return _channel.WriteAsync(bytes, token);
			}
		}

		public void ConnectionVerified(CancellationToken token)
		{
			lock (_syncLocker)
			{
				var currentChannel = _channel;
				if (currentChannel == null)
				{
					return;
				}
				currentChannel.ConnectionVerified(token);
			}
		}

		/// <summary>
		/// Closes the connection
		/// </summary>
		public void Close()
		{
			// Close disposes the channel without unsubscribing from it; Dispose unsubscribes
			// first.
			lock (_syncLocker)
			{
				// Delete all resources and apply changes
				if (_channel != null)
				{
					_channel.Dispose();
					_channel = null;
				}
			}
		}
		/// <summary>
		/// Dispose all the resources that is used by connection
		/// Has to unsubscribe from all listeners
		/// </summary>
		public void Dispose()
		{
			lock (_syncLocker)
			{
				if (_channel != null)
				{
					UnSubscribeFromChannelEvents(_channel);
					_channel.Dispose();
					_channel = null;
				}
			}
		}

		private void SubscribeForChannelEvents(IBluetoothChannel channel)
		{
			if (channel != null)
			{
				channel.OnPacketReceived += ChannelOnPacketReceived;
				channel.OnLostConnection += ChannelOnLostConnection;
			}
		}

		private void UnSubscribeFromChannelEvents(IBluetoothChannel channel)
		{
			if (channel != null)
			{
				channel.OnPacketReceived -= ChannelOnPacketReceived;
				channel.OnLostConnection -= ChannelOnLostConnection;
			}
		}

		private void ChannelOnLostConnection(object sender, ChannelConnectionLostEventArgs e)
		{
			lock (_syncLocker)
			{
				_logger.Debug("BluetoothConnection -> Connection lost");
				// The channel is cleared under the lock, but the event is raised after the lock is
				// released, so subscribers can call back into this object without deadlocking.
				if (_channel != null)
				{
					_channel.Dispose();
					_channel = null;
				}
			}
			FireConnectionLostEvent();
		}

		private void ChannelOnPacketReceived(byte[] obj)
		{
		    Packet command;
            // Packets that cannot be deserialized are logged and dropped without closing the
            // channel.
            if (SerializeManager.TryDeserialize(obj, out command, _logger))
            {
				var handleReceive = OnReceivePacket;
				if (handleReceive != null)
				{
                    handleReceive(this, new CommunicationPackageEventArgs(command));
				}
			}
			else
			{
				_logger.Warning("BluetoothConnection -> Unable to parse network packet");
			}
		}

		private void FireConnectionLostEvent()
		{
			var handleLost = OnConnectionLost;
			if (handleLost != null)
			{
				handleLost(this, EventArgs.Empty);
			}
		}
	}
}
