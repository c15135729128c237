/*
 * Abstract base that lists conversation threads, one summary row per thread, from a
 * content-resolver URI whose column names and address subclasses supply. Both public methods run
 * their read through DoOperation, which executes it on the thread pool and maps failures to
 * LackPermissionsException or OperationFailedException. ReadSmsThreads queries with a projection
 * built from the subclass column names. ReadConversation turns each row into a ConversationThread,
 * resolves recipient ids through the canonical-address URI when the row has no address, and marks
 * rows with a positive error code as failed. Two virtual hooks let subclasses reorder the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Beam.Common.Core;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler.ConversationThreadProviders
{
    public abstract class ConversationThreadProvider : IConversationThreadProvider
    {
        #region Filds
        private readonly IContentResolver _contentResolver;
        private readonly IContentUris _contentUris;
        private readonly IStringResourceProvider _stringResourceProvider;

        /// <summary>
        /// Column-index cache keyed by name, shared across all thread queries on this instance, so
        /// it assumes every thread cursor puts a given column at the same index.
        /// </summary>
        private readonly Dictionary<string, int> _columns = new Dictionary<string, int>();
        private readonly ISmsMmsColumnNames _smsMmsColumnNames;
        private readonly ISmsHelper _smsHelper;

        #endregion

        #region Columns Names

        public abstract List<string> FirstChoiceForManufacturers { get; }

        /// <summary>
        /// Contacts, Error and DateSent may be null or empty: GetProjection then omits them and
        /// ReadConversation uses empty contacts, error 0 and sent date 0 instead. ThreadId, Date,
        /// Body, Address, Read and Type are always read.
        /// </summary>
        protected abstract string ThreadId { get; }
        protected abstract string Date { get; }
        protected abstract string DateSent { get; }
        protected abstract string Body { get; }
        protected abstract string Address { get; }
        protected abstract string Read { get; }
        protected abstract string Type { get; }
        protected abstract string ContentType { get; }
        protected abstract string Contacts { get; }
        protected abstract string Error { get; }
        protected abstract string ContentSmsUri { get; }

        #endregion
        #region Properties

        protected ILogger Logger { get; set; }
        /// <summary>
        /// Base of the per-contact URI that GetContactAddress queries to turn a recipient id into
        /// an address.
        /// </summary>
        protected string CanonicalAddressStr { get { return "content://mms-sms/canonical-address"; } }
        protected string MmsContentPart { get { return "content://mms/part"; } }
        protected string MmsContentAddr { get { return "content://mms/{0}/addr"; } }

        #endregion

        #region Constructors
        protected ConversationThreadProvider(IContentResolver contentResolver, IContentUris contentUris, 
            IStringResourceProvider stringResourceProvider, ILogger logger, ISmsMmsColumnNames smsMmsColumnNames, ISmsHelper smsHelper)
        {
            _contentResolver = contentResolver;
            _contentUris = contentUris;
            _stringResourceProvider = stringResourceProvider;
            _smsMmsColumnNames = smsMmsColumnNames;
            _smsHelper = smsHelper;
            Logger = logger;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Resolves to null when no row matches, since the default hook returns FirstOrDefault of
        /// an empty list.
        /// </summary>
        public Task<ConversationThread> GetConversationThread(int conversationId)
        {
            return DoOperation(() => GetSingleConversationThread(conversationId));
        }

        public Task<List<ConversationThread>> GetConversationThreads()
        {
            return DoOperation(CollectConversationThreads);
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Allows to query all the threads and sort them
        /// </summary>
        protected virtual List<ConversationThread> SortConversationThreadsIfNeeded(
            List<ConversationThread> threads)
        {
            return threads;
        }

        /// <summary>
        /// Receives only the rows matching one thread id; a subclass can reorder them before the
        /// first is taken.
        /// </summary>
        protected virtual ConversationThread SortConversationThreadIfNeededAndReturnFirst(
            List<ConversationThread> threads)
        {
            return threads.FirstOrDefault();
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Read all conversation threads from the phone
        /// </summary>
        private List<ConversationThread> CollectConversationThreads()
        {
            var threads = ReadSmsThreads(_contentResolver, ContentSmsUri);
            threads = SortConversationThreadsIfNeeded(threads);

            return threads;
        }

        /// <summary>
        /// Reads single conversation for a special thread id
        /// </summary>
        private ConversationThread GetSingleConversationThread(int conversationId)
        {
            // conversationId is an int, so the concatenated filter holds only digits: a column
            // "thread_id" and id 42 give "thread_id=42".
            var selection = ThreadId + "=" + conversationId;
            var threads = this.ReadSmsThreads(this._contentResolver, this.ContentSmsUri, selection);
            return this.SortConversationThreadIfNeededAndReturnFirst(threads);
        }

        private List<ConversationThread> ReadSmsThreads(
            IContentResolver contentResolver, string uri, string selection = null)
        {
            var projection = GetProjection();

            var threads = new List<ConversationThread>();
            // Ordering comes from the shared column-name set's default sort order; no selection
            // arguments are used because the filter is already literal.
            using (var cursor = contentResolver.Query(uri, projection, selection, null, _smsMmsColumnNames.DefaultSortOrder))
            {
                // A null cursor or no rows gives an empty list; every row read is added, since
                // ReadConversation never returns null.
                if (cursor != null && cursor.MoveToFirst())
                {
                    do
                    {
                        LogSmsColumns(cursor, "CONVERSATION");

                        var thread = ReadConversation(cursor);
                        threads.Add(thread);
                    }
                    while (cursor.MoveToNext());
                }

                // Closed explicitly and then disposed again as the using block ends.
                if (cursor != null)
                    cursor.Close();
            }

            return threads;
        }

        private string[] GetProjection()
        {
            var overal = new List<string>();
            overal.Add(this.ThreadId);
            overal.Add(this.Date);
            overal.Add(this.DateSent);
            overal.Add(this.Body);
            overal.Add(this.Address);
            overal.Add(this.Read);
            overal.Add(this.Type);
            overal.Add(this.ContentType);
            overal.Add(this.Contacts);
            overal.Add(this.Error);
            
            // Distinct runs before the empty filter, so two properties naming the same column
            // request it once, and empty names such as an unset Error are dropped.
            return overal.Distinct()
                .Where(x => !string.IsNullOrEmpty(x))
                .ToArray();

        }

        private ConversationThread ReadConversation(IContentResolverCursor cursor)
        {
            var id = cursor.GetIntEx(GetColumnIndex(cursor, ThreadId));
            var phoneNumber = cursor.GetStringEx(GetColumnIndex(cursor, Address));
            var messageBody = cursor.GetStringEx(GetColumnIndex(cursor, Body));
            var read = cursor.GetIntEx(GetColumnIndex(cursor, Read));
            var conversationType = cursor.GetIntEx(GetColumnIndex(cursor, Type));
            // GetString is used here and not GetStringEx, so it does not have the handling the Ex
            // readers give; a null (no recipient ids) reads as empty.
            var contacts = string.IsNullOrEmpty(this.Contacts)
                ? string.Empty
                : cursor.GetString(GetColumnIndex(cursor, Contacts)) ?? string.Empty;
            // The received date is read unconditionally, so Date must name a real column.
            var datareceived = cursor.GetLongEx(GetColumnIndex(cursor, this.Date));
            var errorCode = string.IsNullOrEmpty(Error)
                ? 0
                : cursor.GetIntEx(GetColumnIndex(cursor, Error));

            var datesent = string.IsNullOrEmpty(this.DateSent)
                ? 0
                : cursor.GetLongEx(GetColumnIndex(cursor, this.DateSent));

            // The date is chosen from the original type before any error override below, so a
            // failed message keeps the date its real type selects.
            var datetimeutc = this._smsHelper.GetSentReceivedDateInUnixTime(
                (SmsType)conversationType, datareceived, datesent);

            // When the row has no address, the space-separated recipient ids from Contacts are
            // resolved instead; with no Contacts column this yields an empty string.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                phoneNumber = GetMultipleRecipientAddresses(contacts);
            }

            // Only checked when an Error column exists; a positive code turns the type into
            // SmsType.Failed, while 0 or a negative code keeps it.
            if (!string.IsNullOrEmpty(Error))
            {
                if (errorCode > 0)
                {
                    conversationType = (int) SmsType.Failed;
                }

                Logger.Debug($"ConversationThreadProvider -> Read Sms: error code '{errorCode}', type '{conversationType}'");
            }

            return new ConversationThread(id, phoneNumber, messageBody, datetimeutc, conversationType, read, true);
        }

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

        /// <summary>
        /// For contacts "12 34" each id is looked up and the results joined as "address12;
        /// address34"; non-numeric tokens, including empty ones from doubled spaces, are skipped,
        /// and no numeric token gives an empty string.
        /// </summary>
        private string GetMultipleRecipientAddresses(string contacts)
        {
            List<string> returnVal = new List<string>();
            foreach (var possibleContact in contacts.Split(' '))
            {
                long contactId = 0;
                if (long.TryParse(possibleContact, out contactId))
                {
                    returnVal.Add(GetContactAddress(contactId));
                }
            }

            return returnVal.Count > 0 ? string.Join("; ", returnVal) : string.Empty;
        }

        private string GetContactAddress(long contactId)
        {
            // Stays the Unknown resource text when the cursor is null or has no rows; otherwise
            // only the first row's address is taken.
            string retVal = _stringResourceProvider.Unknown;
            var canonicalAddressUri = _contentUris.WithAppendedId(CanonicalAddressStr, contactId);

            var projection = new[] { "address" };
            using (var cursor = _contentResolver.Query(canonicalAddressUri, projection, null, null, null))
            {
                if (cursor != null)
                {
                    while (cursor.MoveToNext())
                    {
                        // Read by this cursor's own index, not the shared column cache, which holds
                        // the thread cursor's indexes.
                        retVal = cursor.GetStringEx(cursor.GetColumnIndex("address"));
                        break;
                    }
                }

                if (cursor != null)
                    cursor.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Wraps a synchronous read in a thread-pool task and exposes the result through a
        /// completion source, with the same success and failure flow as
        /// ConversationProvider.GetConversation.
        /// </summary>
        private Task<T> DoOperation<T>(Func<T> func)
        {
            //.NET 4.0-4.5. Task AggregateException wrapper
            Logger.Info("ConversationThreadProvider -> Start reading operation");
            var completionResult = new TaskCompletionSource<T>();

            var task = Task.Run(() =>
            {
                var result = func.Invoke();

                Logger.Info("ConversationThreadProvider -> Done reading operation");
                completionResult.TrySetResult(result);
            });

            task.ContinueWith((r) =>
            {
                // The first inner exception of the flattened aggregate selects the exception type;
                // Handle with a true predicate marks every inner exception observed after logging
                // it.
                var exception = ExceptionDispatchInfo.Capture(r.Exception.Flatten().InnerException).SourceException;
                r.Exception.Handle(
                    innerException =>
                    {
                        Logger.Info($"ConversationThreadProvider -> Failed to read data: '{innerException.Message}'");
                        return true;
                    });

                if (exception is LackPermissionsException)
                {
                    completionResult.TrySetException(new LackPermissionsException("Failed to collect data from the phone due to absence of the permissions"));
                }
                else
                {
                    // Unlike ConversationProvider, the original exception is not attached here, so
                    // only the log line records its message.
                    completionResult.TrySetException(new OperationFailedException("Failed to collect data from the phone"));
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);

            return completionResult.Task;
        }

        private void LogSmsColumns(IContentResolverCursor cursor, string tag)
        {
        }
        #endregion

    }
}
