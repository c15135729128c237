/*
 * Reads the messages of one SMS/MMS conversation through a content resolver and returns them as
 * PhoneSms objects, optionally limited to messages on or after a last-sync time. GetConversation
 * runs the read on a thread-pool task and reports failures through a TaskCompletionSource as
 * either LackPermissionsException or OperationFailedException. GetMessagesFromConversation builds
 * the URI and date filter, and ReadSmsThread walks the cursor in ascending date order. Plain SMS
 * rows are read locally and MMS rows are handed to the MMS reader, whose content is loaded after
 * the cursor closes. Column indexes are cached per instance in _columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Beam.Common.Core;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler.ConversationProviders
{
    public class ConversationProvider : IConversationProvider
    {
        #region Fields
        private const string SmsContent = "content://mms-sms/conversations/{0}";
        private readonly ILogger _logger;
        private readonly IContentResolver _contentResolver;
        private readonly IConversationColumnNames _columnNames;
        private readonly ISmsHelper _smsHelper;
        private readonly IMmsReader _mmsReader;
        /// <summary>
        /// Filled on the first lookup of each name and never cleared, so every cursor this instance
        /// reads is assumed to place a column at the same index.
        /// </summary>
        private readonly Dictionary<string, int> _columns = new Dictionary<string, int>();

        #endregion

        #region Constructors
        public ConversationProvider(
            ILogger logger,
            IContentResolver contentResolver,
            IConversationColumnNames columnNames,
            ISmsHelper smsHelper,
            IMmsReader mmsReader)
        {
            _logger = logger;
            _contentResolver = contentResolver;
            _columnNames = columnNames;
            _smsHelper = smsHelper;
            _mmsReader = mmsReader;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Task that returns the list of the sms events based on the thread id and last sync date
        /// </summary>
        public Task<List<PhoneSms>> GetConversation(int threadId, DateTime? lastSyncDate)
        {
            _logger.Info($"ConversationProvider -> Start reading operation for ConvId='{threadId}', LastSyncDate='{lastSyncDate}'");

            //.NET 4.0-4.5. Task AggregateException wrapper
            var completionResult = new TaskCompletionSource<List<PhoneSms>>();
            // Any exception thrown here faults task and is handled by the continuation below;
            // completionResult receives a value only on success.
            var task = Task.Run(() =>
                {
                    var result = GetMessagesFromConversation(threadId, lastSyncDate);

                    _logger.Info("ConversationProvider -> Done read operation");
                    completionResult.TrySetResult(result);
                });

            // NotOnRanToCompletion makes this run only when the read did not finish normally;
            // ExecuteSynchronously runs it on the thread that completed the task.
            task.ContinueWith((r) =>
                {
                    // The first inner exception of the flattened aggregate decides which exception
                    // type callers see.
                    var exception = ExceptionDispatchInfo.Capture(r.Exception.Flatten().InnerException).SourceException;
                    // A predicate returning true marks every inner exception as handled after
                    // logging it, so the aggregate does not surface as an unobserved task
                    // exception.
                    r.Exception.Handle(
                        innerException =>
                            {
                                _logger.Info($"ConversationProvider -> Failed to read data: {innerException.Message}");
                                return true;
                            });

                    // Permission failures are re-raised as a new LackPermissionsException with a
                    // fixed message; any other failure becomes OperationFailedException with the
                    // base exception attached.
                    if (exception is LackPermissionsException)
                        completionResult.TrySetException(new LackPermissionsException("Failed to collect data from the phone due to absence of the permissions"));
                    else
                        completionResult.TrySetException(new OperationFailedException("Failed to collect data from the phone", r.Exception.GetBaseException()));
                }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);

            // Callers get the completion source's task, which faults with the single exception
            // chosen above.
            return completionResult.Task;
        }
        #endregion

        #region Protected Methods
        protected virtual string CreateUri(int threadId)
        {
            return string.Format(SmsContent, threadId);
        }

        /// <summary>
        /// The content-type column is what IsMms inspects in ReadSmsThread to route a row to the
        /// MMS reader.
        /// </summary>
        protected virtual string[] GetProjection()
        {
            return new[]
                {
                    _columnNames.Id,
                    _columnNames.Address,
                    _columnNames.Body,
                    _columnNames.Date,
                    _columnNames.DateSent,
                    _columnNames.Read,
                    _columnNames.Type,
                    _columnNames.BaseMmsColumnContentType,
                    _columnNames.Subject
                };
        }

        /// <summary>
        /// An MMS row is added to both lists. Once the cursor is closed, TryReadMmsData is
        /// attempted for each MMS, and any that fails is removed from result. Rows that yield null
        /// are dropped.
        /// </summary>
        protected virtual List<PhoneSms> ReadSmsThread(IContentResolver contentRessolver, string uri, string selection, string[] selectionArgs)
        {
            var projection = GetProjection();

            var result = new List<PhoneSms>();
            var mmsResult = new List<PhoneSms>();
            // The sort is the literal "date ASC", independent of the configured column names.
            using (var cursor = contentRessolver.Query(uri, projection, selection, selectionArgs,
                "date ASC"))
            {
                // A null cursor or an empty result leaves both lists empty, so an empty list is
                // returned.
                if (cursor != null && cursor.MoveToFirst())
                {
                    do
                    {
                        PhoneSms sms;
                        if (_smsHelper.IsMms(cursor, _columnNames.BaseMmsColumnContentType))
                        {
                            LogSmsColumns(cursor, "MMS");
                            sms = _mmsReader.ReadMmsId(cursor, _columnNames);
                            if (sms != null)
                            {
                                mmsResult.Add(sms);
                            }
                        }
                        else
                        {
                            sms = ReadSms(cursor);
                        }

                        if (sms != null)
                        {
                            result.Add(sms);
                        }
                    } while (cursor.MoveToNext());
                }

                cursor?.Close();
            }

            // Runs only after the thread cursor is closed, and walks MMS entries in the same date
            // order in which they were read.
            foreach (var photoSms in mmsResult)
            {
                if (!_mmsReader.TryReadMmsData(contentRessolver, photoSms))
                {
                    result.Remove(photoSms);   
                }
            }
            return result;
        }

        /// <summary>
        /// The first call for a name asks the cursor and stores its answer; later calls return the
        /// stored index without consulting the cursor.
        /// </summary>
        private int GetColumnIndex(IContentResolverCursor cursor, string columnName)
        {
            int retVal;
            if (_columns.TryGetValue(columnName, out retVal))
            {
                return retVal;
            }

            retVal = cursor.GetColumnIndex(columnName);
            _columns.Add(columnName, retVal);

            return retVal;
        }

        private PhoneSms ReadSms(IContentResolverCursor cursor)
        {
            var sms = new PhoneSms();
            sms.Id = cursor.GetIntEx(GetColumnIndex(cursor, _columnNames.Id));
            sms.PhoneNumber = cursor.GetStringEx(GetColumnIndex(cursor, _columnNames.Address));
            sms.Body = cursor.GetStringEx(GetColumnIndex(cursor, _columnNames.Body));
            // A Read value of 0 marks the message as new; any other value means it has been read.
            sms.IsNew = cursor.GetIntEx(GetColumnIndex(cursor, _columnNames.Read)) == 0;

            // The raw type is mapped to a folder, and both dates are passed so the helper can
            // choose by folder which one becomes the message time.
            var type = cursor.GetIntEx(GetColumnIndex(cursor, _columnNames.Type));
            sms.Folder = CommonSmsConstants.GetCorrectSmsType(type);
            var datereceived = cursor.GetLongEx(GetColumnIndex(cursor, _columnNames.Date));
            
            var datesent = cursor.GetLongEx(GetColumnIndex(cursor, _columnNames.DateSent));
            sms.SentReceiveDateUnixTicks = _smsHelper.GetSentReceivedDateInUnixTime(sms.Folder, datereceived, datesent);

            // Checked after all columns are read; a row with an empty body returns null and is
            // skipped by ReadSmsThread.
            if (string.IsNullOrEmpty(sms.Body))
            {
                return null;
            }

            return sms;
        }

        private List<PhoneSms> GetMessagesFromConversation(int threadId, DateTime? lastSyncDate)
        {
            var contentUri = CreateUri(threadId);

            // Without a last-sync date the selection stays null and every message in the thread is
            // returned.
            string selection = null;
            if (lastSyncDate.HasValue)
            {
                var unixMillisSync = DateTimeHelper.GetUnixTimestampMillis(lastSyncDate.Value);
                var isMms = "( " + _columnNames.BaseMmsColumnContentType + " = 'application/vnd.wap.multipart.related' ) ";

                // Multiplying the column by 1000 puts a value stored in seconds on the millisecond
                // scale of the threshold: a stored 5 becomes 5000 and passes a threshold of 4000,
                // while a direct comparison of 5 with 4000 fails.
                var isDateInPeriod = _columnNames.Date + " *1000 >= " + unixMillisSync.ToString(CultureInfo.InvariantCulture);
                var isDateSentInPeriod = _columnNames.DateSent + " *1000 >= " + unixMillisSync.ToString(CultureInfo.InvariantCulture);

                // These terms compare the raw column against the millisecond threshold, which
                // suits values already stored in milliseconds.
                var isDateInPeriodWithoutPartialDayCut = _columnNames.Date + ">= " + unixMillisSync.ToString(CultureInfo.InvariantCulture);
                var isDateSentInPeriodWithoutPartialDayCut = _columnNames.DateSent + ">= " + unixMillisSync.ToString(CultureInfo.InvariantCulture);

                // A row is selected if either raw date meets the threshold, or if it is an MMS of
                // type multipart/related and either date times 1000 meets it.
                selection = $"(( {isDateInPeriodWithoutPartialDayCut} or {isDateSentInPeriodWithoutPartialDayCut} ) or ({isMms} and ({isDateInPeriod} or {isDateSentInPeriod}) ) )";
            }

            // Values are written straight into the selection with invariant culture, so no group
            // separators appear and no selection arguments are needed.
            return ReadSmsThread(_contentResolver, contentUri, selection, null);
        }
        private void LogSmsColumns(IContentResolverCursor cursor, string tag)
        {
        }

        #endregion
    }
}
