using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Handshake
{
	/// <summary>
	/// Base class for handshake handler in both Android and Windows
	/// Provides handshake flow controlling methods
	/// </summary>
	public abstract class HandshakeHandlerBase : IHandshakeHandler, IProtocolHandlerService
	{
		/// <summary>
		/// Default handshake timeout in milliseconds, so 10000 is ten seconds; the actual delay
		/// used is the value passed to the constructor.
		/// </summary>
		public const int HandshakeTimeout = 10000;

		protected readonly ILogger Logger;
		protected readonly ProtocolStateFactoryBase FactoryBase;
		private readonly object _synObject = new object();
		private readonly int _handshakeTimeout;

		private int _connectionId;
		/// <summary>
		/// Holds the caller's pending handshake result; it is null whenever no handshake is
		/// awaiting a result, and every completion path sets it back to null.
		/// </summary>
		private TaskCompletionSource<HandshakeState> _handshakeTaskSource;

		protected HandshakeHandlerBase(ILogger logger, ProtocolStateFactoryBase factoryBase, int handshakeTimeout)
		{
			Logger = logger;
			FactoryBase = factoryBase;
			_handshakeTimeout = handshakeTimeout;
			// A new handler always starts in the None state from the factory.
			CurrentHanshakeState = FactoryBase.GetNoneState();
		}

		/// <summary>
		/// Gets current protocol state
		/// </summary>
		public ProtocolStateBase CurrentHanshakeState { get; protected set; }

		/// <summary>
		/// Gets state of current Connection state
		/// </summary>
		public HandshakeState CurrentConnectionState { get { return CurrentHanshakeState.State; } }

		/// <summary>
		/// Reset all data and assigns all inner states to None
		/// </summary>
		public virtual void Reset()
		{
			// Cancelling under the lock stops a timeout continuation or a completion from racing
			// with the reset of the task source.
			lock (_synObject)
			{
				if (_handshakeTaskSource != null)
				{
					// Cancel pending handshake before setting new task source
					_handshakeTaskSource.TrySetCanceled();
				}
				_handshakeTaskSource = null;
				Logger.Debug("HandshakeHandler -> Reset protocol state to default one...");
			}
			// The state is replaced outside the lock, so a reader may briefly see the old state
			// after the task source is already cleared.
			CurrentHanshakeState = FactoryBase.GetNoneState();
		}

		/// <summary>
		///Trigger handshake process after receiving new command
		/// </summary>
		/// <param name="command"></param>
		public void PackageReceived(Packet command)
		{
			// Any packet that is not a HandshakeCommand ends the handshake as Terminate and
			// resets, because regular commands are refused until the handshake passes.
			lock (_synObject)
			{
				var handshakeCmd = command as HandshakeCommand;
				if (handshakeCmd != null)
				{
					OnPacketReceived(handshakeCmd);
					return;
				}
				Logger.Debug("HandshakeHandler -> Incorrect state. It is not possible to process regular commands until handshake is passed");
				OnHandshakeCompleted(HandshakeState.Terminate);
				Reset();
			}
		}

		/// <summary>
		/// Start hadlshake process
		/// </summary>
        public Task<HandshakeState> DoHandshake(IBluetoothConnection connection, CancellationToken token)
		{
			Task<HandshakeState> result;
			// Under the lock, as the timeout and a received packet complete the task.
			lock (_synObject)
			{
				if (_handshakeTaskSource != null) {
					 // Cancel pending handshake before setting new task source
					_handshakeTaskSource.TrySetCanceled();
				}
				// The task is captured before OnHandshakeStart runs, so the caller still gets this
				// handshake's task even if the start logic completes it and clears the field.
				_handshakeTaskSource = new TaskCompletionSource<HandshakeState>();
				result = _handshakeTaskSource.Task;
			}
    		OnHandshakeStart(connection, token);
    		return result;
		}

		/// <summary>
		/// Accept command package
		/// </summary>
		/// <param name="command"></param>
		public virtual void OnPacketReceived(HandshakeCommand command)
		{
			Logger.Debug("HandshakeHandler -> Handshake command received. Update protocol state...");

			try
			{
				lock (_synObject)
				{
					// GetNextState may throw; the catch blocks below map each exception type to
					// either a Terminate result or a faulted task.
					CurrentHanshakeState = CurrentHanshakeState.GetNextState(command);
    				Logger.Debug(String.Format("HandshakeHandler -> Moved to the '{0}' state ", CurrentHanshakeState.State));
					// Completion is checked while still holding the lock, so the state and the
					// task result change together.
					CheckIfHandshakeIsDone(command);
				}
			}
			catch (ProtocolException ex) // Exceptions that need no analyzing evoke the same action
			{
                Logger.Warning(ex, "HandshakeHandler -> Wrong protocol state. Disconnect!");
				OnHandshakeCompleted(HandshakeState.Terminate);
				Reset();
			}
			catch (IncompatibleVersionException ex)
			{
				Logger.Debug("HandshakeHandler -> Handshake failed. Unsupported app version is detected");
                OnHandshakeFailed(ex);
                Reset();
            }
			catch (LackPermissionsException ex)
			{
				Logger.Debug("HandshakeHandler -> Handshake passed but connection were rejected due to the lack of permissions on the agent");
                OnHandshakeFailed(ex);
                Reset();
            }
			catch (Exception ex)
			{
				Logger.Error(ex, "HandshakeHandler -> Unexpected exception. Disconnect!");
				OnHandshakeCompleted(HandshakeState.Terminate);
				Reset();
			}
		}

		#region Virtual methods

		/// <summary>
		/// Start handshake process. Both sides has to respond by sending back an valid command.
		/// </summary>
		protected virtual void OnHandshakeStart(IBluetoothConnection connection, CancellationToken token)
		{
		}

		/// <summary>
		/// Launch timer waiting to cancel connection
		/// </summary>
		protected void StartConnectionCancellationSpotter(CancellationToken token)
		{
			Logger.Debug("HandshakeHandler -> Start handshake timeout verification");
			// Each start bumps the id, so a timer from an earlier handshake sees a different id
			// and does nothing.
			_connectionId++;
			var cancelationConnectionId = _connectionId;
			// The delay continuation is passed the token, so cancelling the token also keeps the
			// timeout from firing.
			Task.Delay(_handshakeTimeout).ContinueWith(t =>
				{
					lock (_synObject) 
					{
						try
						{
							// The timeout fires only while a handshake is still pending and the
							// token is not cancelled, and only for the handshake that started this
							// timer.
							if (!token.IsCancellationRequested &&
								_handshakeTaskSource != null &&
								_connectionId == cancelationConnectionId)
							{
								Logger.Debug("HandshakeHandler -> Handshake timeout exceeded. Disconnecting...");
								OnHandshakeFailed(new TimeoutException("Handshake timeout expired"));
							}
						}
						catch (Exception) 
						{
							Logger.Debug("HandshakeHandler ->Exception in StartConnectionCancellationSpotter");
                          return;
						}
					}
				}, token);
		}

		/// <summary>
        /// If handshake was unsuccessful - set exception result and stop handshake procedure
        /// </summary>
        /// <param name="exceptionResult">Exception with failed handshake</param>
        protected virtual void OnHandshakeFailed(Exception exceptionResult)
        {
            lock (_synObject)
            {
                if (_handshakeTaskSource != null)
                {
                    // TrySetException is used because the task may already have been completed or
                    // cancelled by another path.
                    _handshakeTaskSource.TrySetException(exceptionResult);
                }
                _handshakeTaskSource = null;
            }
        }

		/// <summary>
		/// Sets handshake result 
		/// </summary>
		protected virtual void OnHandshakeCompleted(HandshakeState state)
		{
			lock (_synObject)
			{
				if (_handshakeTaskSource != null)
				{
					_handshakeTaskSource.TrySetResult(state);
				}
				_handshakeTaskSource = null;
			}
		}


		#endregion

		#region Private methods

		private void CheckIfHandshakeIsDone(HandshakeCommand command)
		{
			// These checks are independent ifs, so more than one can run; OnHandshakeCompleted
			// ignores any call after the first because it nulls the task source.
			if (CurrentHanshakeState.State == HandshakeState.Terminate)
			{
				OnHandshakeCompleted(HandshakeState.Terminate);
				Reset();
			}
			if (CurrentHanshakeState.State == HandshakeState.ConnectionGranted)
			{
                OnHandshakeCompleted(HandshakeState.ConnectionGranted);
            }
            if (CurrentHanshakeState.State == HandshakeState.ConnectionRejected)
            {
                OnHandshakeCompleted(HandshakeState.ConnectionRejected);
            }
			if (CurrentHanshakeState.State == HandshakeState.DisconnectConfirmed)
			{
				OnHandshakeCompleted(HandshakeState.DisconnectConfirmed);
				Reset();
			}
			// This check reads the incoming command's state, not the new protocol state, so a
			// rejection command from the remote side completes the task as ConnectionRejected
			// whatever state was reached.
			if (command.State == HandshakeState.ConnectionRejected)
			{
				OnHandshakeCompleted(HandshakeState.ConnectionRejected);
			}
		}

		#endregion
	}
}
