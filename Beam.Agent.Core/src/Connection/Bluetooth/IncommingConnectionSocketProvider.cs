/*
 * Supplies one incoming Bluetooth connection per call. It opens an RFCOMM server socket, waits for
 * a single client, and closes the server socket before returning the connected socket or null.
 * Open and accept failures have separate counters, each reset on success. Every failure is logged
 * at info level. An error is logged only after more than ten consecutive failures, and then at
 * most once per twelve hours.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Bluetooth
{
	public class IncommingConnectionSocketProvider : IIncommingConnectionSocketProvider
	{
		public const string Tag = "IncommingConnectionSocketProvider";
		/// <summary>
		/// A counter must exceed this value, so the eleventh consecutive failure is the first that
		/// can be logged as an error.
		/// </summary>
		private const int MaxExceptionCountLimit = 10;

		private readonly IBluetoothAdapterWrapper _bluetoothAdapter;
		private readonly ILogger _logger;
		private int _getSocketExceptionCount;
		private int _acceptSocketExceptionCount;
		/// <summary>
		/// Kept in a field so that Close can reach it while AcceptAsync is pending.
		/// </summary>
		private IBluetoothServerSocket _serverSocket;
		private DateTime? _lastAcceptAsyncExceptionReport;
		private DateTime? _lastListenUsingRfcommExceptionReport;

		public IncommingConnectionSocketProvider(IBluetoothAdapterWrapper bluetoothAdapter, ILogger logger)
		{
			_bluetoothAdapter = bluetoothAdapter;
			_logger = logger;
		}

		public async Task<IBluetoothSocket> ListenForIncommingConnections(CancellationToken token)
		{
			try
			{
				_serverSocket = GetBluetoothServerSocket();

				// Cancellation is checked before registering on the token; the finally block still
				// closes a socket that was just opened.
				if (_serverSocket == null || token.IsCancellationRequested)
				{
					return null;
				}

				try
				{
					// Cancelling closes the server socket, which ends a pending accept with an
					// exception, so the call returns null.
					using (token.Register(Close))
					{
						var socket = await _serverSocket.AcceptAsync().ConfigureAwait(false);
						// A success clears the failure streak, so the error threshold starts over.
						_acceptSocketExceptionCount = 0;
						_lastAcceptAsyncExceptionReport = null;
						return socket;
					}
				}
				catch (Exception ex)
				{
					_acceptSocketExceptionCount += 1;
					if (_acceptSocketExceptionCount > MaxExceptionCountLimit && TimeThresholdExceeded(_lastAcceptAsyncExceptionReport))
					{
						_lastAcceptAsyncExceptionReport = DateTime.Now;
						_logger.Error(ex, "IncommingConnectionSocketProvider -> Exception when awaiting serverSocket.AcceptAsync. " + ex.Message);
					}
					_logger.Info(string.Format("{0} ->Failed serverSocket.AcceptAsync count = '{1}'. {2}", Tag, _acceptSocketExceptionCount, ex.Message));
				}

				return null;
			}
			finally
			{
				// Runs on every path, including success, so each call accepts at most one
				// connection.
				CloseSocket(_serverSocket);
				_serverSocket = null;
			}
		}

		public void Close()
		{
			CloseSocket(_serverSocket);
			_serverSocket = null;
		}

		private IBluetoothServerSocket GetBluetoothServerSocket()
		{
			try
			{
				var socket = _bluetoothAdapter.ListenUsingRfcommWithServiceRecord("Beam", "a0a1bbca-6797-4028-a9da-9189ba8c9ede");
				_getSocketExceptionCount = 0;
				_lastListenUsingRfcommExceptionReport = null;
				return socket;
			}
			catch (Exception ex)
			{
				_getSocketExceptionCount += 1;
				if (_getSocketExceptionCount > MaxExceptionCountLimit && TimeThresholdExceeded(_lastListenUsingRfcommExceptionReport))
				{
					_lastListenUsingRfcommExceptionReport = DateTime.Now;
					_logger.Error(ex, "IncommingConnectionSocketProvider ->Failed when getting RFCOM service: " + ex.Message);
				}
				_logger.Info(string.Format("{0} ->Failed GetBluetoothServerSocket count = '{1}'. {2}", Tag, _getSocketExceptionCount, ex.Message));
				return null;
			}
		}

		private bool TimeThresholdExceeded(DateTime? time)
		{
			if (time.HasValue)
			{
				// True when the last report is more than twelve hours old; when there has been no
				// report yet, it is always true.
				return time.Value < DateTime.Now.AddHours(-12);
			}
			return true;
		}

		private void CloseSocket(IBluetoothServerSocket serverSocket)
		{
			// Close errors are only logged at info level and never reach the caller.
			try
			{
				if (serverSocket != null)
				{
					serverSocket.Close();
				}
			}
			catch (Exception ex)
			{
				_logger.Info("IncommingConnectionSocketProvider -> ServerSocket close failed. " + ex.Message);
			}
		}
	}
}
