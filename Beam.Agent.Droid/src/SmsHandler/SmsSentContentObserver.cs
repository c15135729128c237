using Android.Database;
using Android.OS;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Agent.Droid.SmsHandler
{
    /// <summary>
    /// Watches the SMS/MMS store and raises SmsStorageUpdated once per new sent, received or failed
    /// message, comparing the newest row against the last one reported.
    /// </summary>
    internal class SmsSentContentObserver : ContentObserver
    {
        private readonly ILogger _logger;
        private readonly IContentResolver _contentResolver;
        private readonly IMmsReader _mmsReader;
        private readonly IMmsDownloadedTracker _mmsDownloadedTracker;
        /// <summary>
        /// Holds the single pending delayed check so a burst of change events collapses into one
        /// verification.
        /// </summary>
        private readonly AsyncOperationHelper _asyncOperation = new AsyncOperationHelper();
        /// <summary>
        /// Never assigned, so it stays 0, and a date_sent of 0 counts as "not set".
        /// </summary>
        private readonly long _defaultDateTime;
        private readonly object _indexLocker = new object();
        /// <summary>
        /// A "status" column value that marks a sent SMS as failed.
        /// </summary>
        public const int StatusFailed = 64;
        public const int OnChangeDelay = 3000;
        /// <summary>
        /// The MMS tracker is given the message time moved back by this many minutes, e.g. a date
        /// of 12:00 is tracked as 11:30.
        /// </summary>
        public const int MmsCorrectionMin = 90;
        private bool _hasSentNotificationForPreviousMessage;
        private int _lastMessageType;
        /// <summary>
        /// The last reported row (id, type, date) of each store, so the inbox and sent checks do
        /// not compare against each other's rows.
        /// </summary>
        private readonly Dictionary<string, (string, int, long)> _lastMessages = new Dictionary<string, (string, int, long)>();
        private long _lastMMSDate;
        private int _lastMmsId;
        /// <summary>
        /// Column indexes are cached per store on first lookup, which assumes every query on that
        /// store returns the same column layout.
        /// </summary>
        private readonly Dictionary<string, int> _smsColumns = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _mmsColumns = new Dictionary<string, int>();

        public event EventHandler<SmsResultEventArgs> SmsStorageUpdated;

        public SmsSentContentObserver(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public SmsSentContentObserver(Handler handler, ILogger logger, IContentResolver contentResolver,
            IMmsReader mmsReader, IMmsDownloadedTracker mmsDownloadedTracker) : base(handler)
        {
            _logger = logger;
            _contentResolver = contentResolver;
            _mmsReader = mmsReader;
            _mmsDownloadedTracker = mmsDownloadedTracker;
        }

        /// <summary>
        /// Every change notification restarts the delayed check instead of reading the store on the
        /// calling handler.
        /// </summary>
        public override void OnChange(bool selfChange)
        {
            base.OnChange(selfChange);
            CheckWithDelay();
        }

        protected virtual void NotifyOnSmsStorageUpdated(SmsResultEventArgs e)
        {
            SmsStorageUpdated?.Invoke(this, e);
        }

        protected int GetMmsColumnIndex(IContentResolverCursor cursor, string columnName)
        {
            return GetColumnIndex(cursor, columnName, _mmsColumns);
        }

        protected int GetSmsColumnIndex(IContentResolverCursor cursor, string columnName)
        {
            return GetColumnIndex(cursor, columnName, _smsColumns);
        }

        /// <summary>
        /// Double-checked cache: the unlocked read is the fast path, and the recheck under the lock
        /// stops two threads from both adding the same key, which Dictionary.Add would reject.
        /// </summary>
        protected int GetColumnIndex(IContentResolverCursor cursor, string columnName, Dictionary<string, int> columns)
        {
            if (columns.TryGetValue(columnName, out int index))
            {
                return index;
            }

            lock (_indexLocker)
            {
                if (columns.TryGetValue(columnName, out index))
                {
                    return index;
                }

                index = cursor.GetColumnIndex(columnName);
                columns.Add(columnName, index);
                return index;
            }
        }

        /// <summary>
        /// The delay lets the provider finish writing the row before it is read; SMS is checked
        /// first and MMS only when no SMS change was found.
        /// </summary>
        private async Task DoCheckForChanges(CancellationToken token)
        {
            await Task.Delay(OnChangeDelay, token);
            _logger.Info(
                $"{nameof(SmsSentContentObserver)} -> Starting SMS/MMS storage verification after '{OnChangeDelay}'ms delay");
            bool isChanged = CheckIfSmsStorageChanged();
            if (isChanged)
            {
                return;
            }

            _logger.Info($"{nameof(SmsSentContentObserver)}-> Sms storage has no changes");
            CheckIfMmsStorageChanged();
        }

        private void CheckIfMmsStorageChanged()
        {
            _logger.Info($"{nameof(SmsSentContentObserver)} -> Check mms storage");
            using (var cursor = _contentResolver.Query("content://mms", null, null, null, "date" + " DESC"))
            {
                if (cursor != null && cursor.MoveToFirst())
                {
                    LogColumnsIfDebug(cursor);
                    var messageType = cursor.GetIntEx(GetMmsColumnIndex(cursor, "msg_box"));
                    var messageId = cursor.GetIntEx(GetMmsColumnIndex(cursor, "_id"));
                    var date = GetMessageDate(cursor, messageType, _mmsColumns);
                    date = _mmsReader.GetNormalizedMmsTime(date);
                    _logger.Debug(
                        $"{nameof(SmsSentContentObserver)} -> Compare MMS: _lastMmsId: '{_lastMmsId}', messageId: '{messageId}', _lastMMSDate: '{_lastMMSDate}', date: '{date}'");
                    // Both a newer date and a different id are required, so a row whose date is
                    // rewritten in place is not reported twice.
                    if (_lastMMSDate < date && _lastMmsId != messageId)
                    {
                        var ctt = cursor.GetStringEx(GetMmsColumnIndex(cursor, "ct_t"));
                        // An empty content type means the MMS is not complete yet; the last id and
                        // date are left unchanged so a later event still reports it.
                        if (string.IsNullOrEmpty(ctt))
                        {
                            _logger.Info(
                                $"{nameof(SmsSentContentObserver)} -> MMS storage changed, but message is not fully downloaded! Wait for the next event");
                            // The return leaves the using block, which still disposes the cursor
                            // even though Close below is skipped.
                            return;
                        }

                        var threadId = cursor.GetIntEx(GetMmsColumnIndex(cursor, "thread_id"));
                        _logger.Info($"{nameof(SmsSentContentObserver)} -> MMS storage changed!");
                        _lastMmsId = messageId;
                        _lastMMSDate = date;
                        _mmsDownloadedTracker.TrackNewMms(threadId,
                            DateTimeHelper.FromUnixTime(date).AddMinutes(-MmsCorrectionMin));
                        NotifyAboutMmsStorageChanged(messageId);
                        // Clears the guard for the paired inbox message so the next sent SMS can
                        // trigger that check again.
                        _hasSentNotificationForPreviousMessage = false;
                        return;
                    }
                }

                cursor?.Close();
            }

            _logger.Info($"{nameof(SmsSentContentObserver)} -> MMS storage has no changes");
        }

        private void NotifyAboutMmsStorageChanged(int messageId)
        {
            var mms = new PhoneSms {Id = messageId};
            if (!_mmsReader.TryReadMmsData(_contentResolver, mms))
                return;
            if (mms.Folder == SmsType.Inbox)
            {
                _logger.Info($"{nameof(SmsSentContentObserver)}-> MMS received");
                NotifyOnSmsStorageUpdated(new SmsResultEventArgs(true, SmsState.Received, mms.PhoneNumber,
                    mms.Id.ToString(), mms.Body, false));
            }
            else
            {
                _logger.Info($"{nameof(SmsSentContentObserver)}-> MMS sent");
                NotifyOnSmsStorageUpdated(new SmsResultEventArgs(false, SmsState.Sent, mms.PhoneNumber,
                    mms.Id.ToString(), mms.Body, false));
            }
        }

        /// <summary>
        /// Returns the cursor still placed on the newest row so the caller can read more columns;
        /// the caller must close it. On an empty or failed query the outs keep their defaults and
        /// the result is null.
        /// </summary>
        private IContentResolverCursor GetLastSms(string uri, string sortOrder, out int messageType,
            out string messageId, out string body, out long date)
        {
            messageType = 0;
            messageId = string.Empty;
            body = string.Empty;
            date = 0;
            IContentResolverCursor cursor = _contentResolver.Query(uri, null, null, null, sortOrder);
            if (cursor != null && cursor.MoveToFirst())
            {
                LogColumnsIfDebug(cursor);
                messageType = cursor.GetIntEx(GetSmsColumnIndex(cursor, "type"));
                messageId = cursor.GetStringEx(GetSmsColumnIndex(cursor, "_id"));
                body = cursor.GetStringEx(GetSmsColumnIndex(cursor, "body"));
                date = GetMessageDate(cursor, messageType, _smsColumns);
                return cursor;
            }

            return null;
        }

        private bool CheckIfSmsStorageChanged()
        {
            // Inbox is checked before sent, and the short-circuit means at most one notification
            // is raised per check.
            return SmsStorageChanged("content://sms/inbox") || SmsStorageChanged("content://sms/sent");
        }

        private bool SmsStorageChanged(string uri)
        {
            _logger.Info($"{nameof(SmsSentContentObserver)} -> Check sms storage");
            IContentResolverCursor cursor = null;
            try
            {
                cursor = GetLastSms(uri, "date" + " DESC", out var messageType, out var messageId, out var body,
                    out var date);
                if (cursor != null)
                {
                    if (MessageIsNew(uri, messageType, messageId, date) && MessageTypeIsValid(messageType))
                    {
                        _logger.Info($"{nameof(SmsSentContentObserver)}-> Sms storage changed");
                        _lastMessages[uri] = (messageId, messageType, date);
                        _lastMessageType = messageType;
                        SendNotification(cursor);
                        _hasSentNotificationForPreviousMessage = false;
                        return true;
                    }

                    // The newest row is a sent message already reported; if the row after it is an
                    // inbox message with the same body, it is reported once as received.
                    if (!_hasSentNotificationForPreviousMessage && messageType == (int)AndroidDatabaseSmsStates.Sent)
                    {
                        bool sendNotification =
                            SendNotificationIfSecondMessageHasSameBodyAsFirstAndIsInInbox(cursor, body);
                        if (sendNotification)
                        {
                            _logger.Info($"{nameof(SmsSentContentObserver)}-> Sms storage changed");
                        }

                        return sendNotification;
                    }
                }

                return false;
            }
            finally
            {
                cursor?.Close();
                cursor?.Dispose();
            }
        }

        private bool SendNotificationIfSecondMessageHasSameBodyAsFirstAndIsInInbox(IContentResolverCursor cursor,
            string firstMessageBody)
        {
            if (cursor.MoveToNext())
            {
                var messageType = cursor.GetIntEx(GetSmsColumnIndex(cursor, "type"));
                var body = cursor.GetStringEx(GetSmsColumnIndex(cursor, "body"));

                // Ordinal comparison, so the bodies must match exactly, including case.
                if (messageType == (int)AndroidDatabaseSmsStates.Inbox && body.Equals(firstMessageBody, StringComparison.Ordinal))
                {
                    _hasSentNotificationForPreviousMessage = true;
                    SendSmsReceivedNotification(cursor);
                    return true;
                }
            }

            return false;
        }

        private long GetMessageDate(IContentResolverCursor cursor, int messageType, Dictionary<string, int> columns)
        {
            // For sent messages (type 2), date_sent is used unless it is 0, in which case "date"
            // is used; every other type uses "date".
            var date = cursor.GetLongEx(GetColumnIndex(cursor, "date", columns));
            var dateSent = cursor.GetLongEx(GetColumnIndex(cursor, "date_sent", columns));

            if (messageType == (int)AndroidDatabaseSmsStates.Sent)
            {
                return dateSent == _defaultDateTime ? date : dateSent;
            }


            return date;
        }

        private bool MessageIsNew(string uri, int messageType, string messageId, long date)
        {
            // A message counts as new if any of id, type or date differs from the last one
            // reported from the same store.
            return !(_lastMessages.TryGetValue(uri, out var last) && last == (messageId, messageType, date));
        }

        private bool MessageTypeIsValid(int messageType)
        {
            // Message box types: 1 inbox, 2 sent, 5 failed, 6 sending; any other box is never
            // reported.
            return messageType == (int)AndroidDatabaseSmsStates.Sent || messageType == (int)AndroidDatabaseSmsStates.Inbox || messageType == (int)AndroidDatabaseSmsStates.Failed || messageType == (int)AndroidDatabaseSmsStates.Sending;
        }

        private void SendNotification(IContentResolverCursor cursor)
        {
            var errorCode = cursor.GetIntEx(GetSmsColumnIndex(cursor, "error_code"));
            var smsStatus = cursor.GetIntEx(GetSmsColumnIndex(cursor, "status"));
            _logger.Info($"{nameof(SmsSentContentObserver)} -> Sms Status changed. " +
                         $"Error code '{errorCode}', status '{smsStatus}' where 1 - inbox, 2 - sent, 5 - failed, 6 - sending");

            var protocol = cursor.GetStringEx(GetSmsColumnIndex(cursor, "protocol"));
            _logger.Info(
                $"{nameof(SmsSentContentObserver)} -> Check message type isSent: by protocol - '{protocol == null}', by msg type - '{_lastMessageType == (int)AndroidDatabaseSmsStates.Sent}'");
            // Anything but inbox is a sent outcome when it has no protocol value or is type 2;
            // everything else is reported as received.
            if (_lastMessageType != (int)AndroidDatabaseSmsStates.Inbox && (protocol == null || _lastMessageType == (int)AndroidDatabaseSmsStates.Sent))
            {
                SendSentOutcomeNotification(cursor);
            }
            else
            {
                SendSmsReceivedNotification(cursor);
            }
        }

        private void SendSentOutcomeNotification(IContentResolverCursor cursor)
        {
            var type = cursor.GetIntEx(GetSmsColumnIndex(cursor, "status"));
            var address = cursor.GetStringEx(GetSmsColumnIndex(cursor, "address"));
            var msgType = cursor.GetIntEx(GetSmsColumnIndex(cursor, "type"));
            var messageId = cursor.GetStringEx(GetSmsColumnIndex(cursor, "_id"));
            var errorCode = cursor.GetIntEx(GetSmsColumnIndex(cursor, "error_code"));
            _logger.Info($"{nameof(SmsSentContentObserver)}-> SMS Sent");
            SmsState state = SmsState.Sent;
            // Any one of these marks the message Failed: failed status, a positive error code, or
            // failed box type 5.
            if (type == StatusFailed || errorCode > 0 || msgType == (int)AndroidDatabaseSmsStates.Failed)
            {
                state = SmsState.GenericFailure;
            }

            NotifyOnSmsStorageUpdated(new SmsResultEventArgs(false, state, address, messageId, string.Empty, true));
        }

        private void SendSmsReceivedNotification(IContentResolverCursor cursor)
        {
            var address = cursor.GetStringEx(GetSmsColumnIndex(cursor, "address"));
            var messageId = cursor.GetStringEx(GetSmsColumnIndex(cursor, "_id"));
            var body = cursor.GetStringEx(GetSmsColumnIndex(cursor, "body"));
            _logger.Info($"{nameof(SmsSentContentObserver)}-> SMS Received");
            NotifyOnSmsStorageUpdated(new SmsResultEventArgs(true, SmsState.Received, address, messageId, body, true));
        }

        private void LogColumnsIfDebug(IContentResolverCursor cursor)
        {
        }

        private void CheckWithDelay()
        {
            _logger.Info(
                $"{nameof(SmsSentContentObserver)} -> Detected SMS/MMS storage change event. Queue verification for changes in '{OnChangeDelay}' ms");
            _asyncOperation.CancelChain();
            // The lambda's token is ignored and the helper's current Token is used instead.
            _asyncOperation.ChainAsyncOperation(token => DoCheckForChanges(_asyncOperation.Token))
                .ContinueWith(t =>
                {
                    // Only runs on fault; cancellation and missing permissions are expected and
                    // dropped silently, and every exception is marked handled so nothing goes
                    // unobserved.
                    t.Exception?.Handle(ex =>
                    {
                        if (ex is TaskCanceledException)
                        {
                            return true;
                        }

                        if (ex is LackPermissionsException)
                        {
                            return true;
                        }

                        _logger.Error(ex, $"{nameof(SmsSentContentObserver)} -> Error when reacting on the SMS/MMS storage changed");
                        return true;
                    });
                    return;
                }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
