/*
 * Plays the device side of a storage check on a fake connection. When the connection manager
 * reports Connected, it waits about 100 ms, feeds in a SyncRequest as if it had been received, and
 * awaits a completion source that the app's sync responses settle. The result is then shown in a
 * confirm dialog. A successful StartSyncResponse leads to a follow-up SyncRequest for one
 * conversation, and a SyncConversationResponse ends the check with true, or with false if it
 * reports failure. The shared completion source is read and replaced under one lock.
 */
using System;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Sync;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public class FakeSyncManager : ClientCommandHandlerBase
    {
        private readonly IFakeConnection _connection;
        private readonly IMessageBox _messageBox;

        private TaskCompletionSource<bool> _taskCompletion;
        private readonly object _lockObj = new object();

        public FakeSyncManager(IFakeConnection connection, IConnectionManager connectionManager, IMessageBox messageBox)
        {
            _connection = connection;
            _messageBox = messageBox;
            connectionManager.ConnectionStateChanged += ConnectionStateChanged;
        }

        public override CommandHandlerType Type => CommandHandlerType.Permanent;

        /// <summary>
        /// OnExecute relies on this filter, because it casts every packet that is not a
        /// StartSyncResponse to SyncConversationResponse.
        /// </summary>
        public override bool CanExecute(Packet packet)
        {
            if (packet is StartSyncResponse)
            {
                return true;
            }

            if (packet is SyncConversationResponse)
            {
                return true;
            }

            return false;
        }

        protected override Task OnExecute(Packet packet)
        {
            if (packet is StartSyncResponse)
            {
                var startSyncResponse = (StartSyncResponse) packet;
                lock (_lockObj)
                {
                    OnStartSyncResponse(startSyncResponse);
                }
            }
            else
            {
                var syncConversationResponse = (SyncConversationResponse) packet;
                lock (_lockObj)
                {
                    OnSyncConversationResponse(syncConversationResponse);
                }
            }

            return Task.FromResult(true);
        }

        private void ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.NewConnectionState == DeviceConnectionState.Connected)
            {
                // If a newer check cancels this one, the await throws and no dialog is shown for
                // it.
                Task.Delay(100).ContinueWith(async t =>
                {
                    var result = await CheckMessageStorage();
                    _messageBox.ShowConfirmDialog("Storage check", result.ToString(), "OK", res => { });
                });
            }
        }

        private Task<bool> CheckMessageStorage()
        {
            TaskCompletionSource<bool> taskCompletion;
            lock (_lockObj)
            {
                // A check that is still pending is cancelled, so later responses only complete the
                // newest check.
                if (_taskCompletion != null)
                {
                    _taskCompletion.TrySetCanceled();
                    _taskCompletion = null;
                }

                taskCompletion = _taskCompletion = new TaskCompletionSource<bool>();
            }

            // The request is injected as a received packet, as if the device had asked the app to
            // sync.
            _connection.FirePacketReceived(new SyncRequest());

            return taskCompletion.Task;
        }

        private void OnSyncConversationResponse(SyncConversationResponse response)
        {
            if (response.OperationFailed)
            {
                // TrySetResult ignores a source that is already set or cancelled, so a late or
                // duplicate response changes nothing.
                _taskCompletion.TrySetResult(false);
                return;
            }

            _taskCompletion.TrySetResult(true);
        }

        private void OnStartSyncResponse(StartSyncResponse response)
        {
            if (response.OperationFailed)
            {
                _taskCompletion.TrySetResult(false);
                return;
            }

            // On success the check does not complete here; it requests the first listed
            // conversation and waits for the SyncConversationResponse that follows.
            if (response.Conversations != null && response.Conversations.Count > 0)
            {
                _connection.FirePacketReceived(new SyncRequest {ConversationId = response.Conversations[0].Id});
            }
            else
            {
                //There was a failure with the WD on getting the last conversation
                //id, then force a sync with Saved Message converstation.
                _connection.FirePacketReceived(new SyncRequest {ConversationId = 1});
            }
        }
    }
}
