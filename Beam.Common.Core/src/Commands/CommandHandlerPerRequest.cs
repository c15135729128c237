/*
 * Runs one outgoing request against a deadline and settles the caller's TaskCompletionSource by
 * whichever comes first. SendCommand starts a timer and then writes the request to the Bluetooth
 * connection. A reply handled through Execute reaches the base OnExecute, which cancels the timer.
 * An elapsed timer calls the derived SetTimeOutResult. A cancelled caller token cancels the
 * completion source and disposes the handler. Because Execute and the timer continuation both take
 * OnExecuteLocker, the reply path and the timeout path never run at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Commands
{
    public abstract class CommandHandlerPerRequest<T> : CommandHandlerPerRequestBase, IDisposable
    {
        private readonly Packet _request;
        private readonly IBluetoothConnection _connection;
        private CancellationTokenRegistration _tokenRegistration;
        private CancellationTokenSource _aggregatedTokenSource;
        private CancellationTokenSource _timeoutTokenSource;
        private ILogger _logger;

        private bool _isDisposed;

        protected CommandHandlerPerRequest(Packet request, IBluetoothConnection connection, TaskCompletionSource<T> completionSource, CancellationToken token, ILogger logger)
        {
            this._logger = logger;
            this._request = request;
            this._connection = connection;
            this.CompletionSource = completionSource;

            // The completion source is passed in as callback state, and TrySetCanceled does
            // nothing if a result was already set. If the token is already cancelled, this
            // callback runs at once, inside the constructor.
            this._tokenRegistration = token.Register(
                (s) =>
                    {
                        ((TaskCompletionSource<T>)s).TrySetCanceled();
                        this.Dispose();
                    },
                this.CompletionSource);
        }

        /// <summary>
        /// With the 60000 ms default, a request whose reply is not handled within 60 seconds of
        /// SendCommand gets the timeout result.
        /// </summary>
        protected virtual int MaxRunTimeInMs { get; set; } = 60000;

        public string RequestId => this._request.CommandId;

        public override CommandHandlerType Type => CommandHandlerType.PerRequest;

        protected TaskCompletionSource<T> CompletionSource { get; }

        public override Task SendCommand(CancellationToken token)
        {
            // The timer starts before the write, so time spent writing counts toward the deadline.
            this.TimeOutTask(token);
            return this._connection.WriteAsync(this._request, token);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected override Task OnExecute(Packet packet)
        {
            // Cancelling the linked source ends the pending delay early, so the timeout
            // continuation sees IsCancellationRequested and leaves the result alone. The source is
            // null before SendCommand and after Dispose.
            this._aggregatedTokenSource?.Cancel();

            return Task.FromResult(true);
        }

        protected abstract void SetTimeOutResult();

        protected virtual void Dispose(bool isDisposing)
        {
            // The body runs once. Disposing the registration stops a later cancellation of the
            // caller token from calling back into this handler.
            if (!this._isDisposed && isDisposing)
            {
                this._aggregatedTokenSource?.Dispose();
                this._aggregatedTokenSource = null;

                this._timeoutTokenSource?.Dispose();
                this._timeoutTokenSource = null;

                this._tokenRegistration.Dispose();
                this._isDisposed = true;
            }
        }

        private void TimeOutTask(CancellationToken token)
        {
            this._timeoutTokenSource = new CancellationTokenSource();
            // The delay ends early if either the caller's token or the timeout source is
            // cancelled.
            this._aggregatedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, this._timeoutTokenSource.Token);
            Task.Delay(this.MaxRunTimeInMs, this._aggregatedTokenSource.Token)
                .ContinueWith(
                    (t) =>
                        {
                            // The continuation runs for every outcome of the delay, and this marks
                            // any fault on it as handled.
                            t.Exception?.Handle(
                                ex =>
                                    {
                                        return true;
                                    });

                            lock (this.OnExecuteLocker)
                            {
                                try
                                {
                                    // Only a delay that ran its full length, with no result set
                                    // yet, produces a timeout result.
                                    if (!this.CompletionSource.Task.IsCompleted && !this._aggregatedTokenSource.IsCancellationRequested)
                                    {
                                        this._logger.Info("CommandHandlerPerRequest -> Send operation timed out. Setting default result.");

                                        this.SetTimeOutResult();
                                    }
                                }
                                catch (Exception e)
                                {
                                    this._logger.Error(e, "CommandHandlerPerRequest -> Exception when trying to set timeout result.");
                                }
                            }
                        });
        }
    }
}
