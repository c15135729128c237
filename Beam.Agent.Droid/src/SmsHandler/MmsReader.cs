/*
 * Reads MMS messages from the Android content provider into PhoneSms objects, and serves their
 * parts as descriptions and as raw bytes. TryReadMmsData fills in a message whose Id is already
 * set, in a fixed order: folder, then address, body and timestamp. It stops at the first step that
 * returns false. The folder must come first because the address and timestamp lookups branch on
 * message.Folder. In the folder, address, timestamp and part queries, a SecurityException is
 * rethrown as LackPermissionsException, while other failures in the read steps are logged and
 * reported as false. Column indexes are cached across calls in two case-insensitive dictionaries:
 * one for message-table cursors and one for part cursors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Net;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.Utils;
using Beam.Agent.Droid.Utils;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Mms;
using Beam.Common.Core.Sms;
using Java.IO;
using ByteArrayOutputStream = Java.IO.ByteArrayOutputStream;
using IOException = Java.IO.IOException;
using SecurityException = Java.Lang.SecurityException;

namespace Beam.Agent.Droid.SmsHandler
{
    public class MmsReader : IMmsReader
    {
        /// <summary>
        /// Times at or above this value are taken as milliseconds and returned unchanged by
        /// GetNormalizedMmsTime; smaller ones are taken as seconds and multiplied by 1000.
        /// </summary>
        private const long MillisecondsBarier = 99999999999L;
        private readonly ILogger _logger;
        private readonly ISmsHelper _helper;
        private readonly IConversationColumnNames _columnNames;
        private readonly IFeatureVersionVerificator _featureVerificator;
        private readonly IPermissionManager _permissionManager;
        private readonly Context _applicationContext;
        /// <summary>
        /// Caches column indexes by name for message-table cursors. The first index found for a
        /// name, including -1 for a missing column, is reused for every later cursor, so all
        /// cursors that look up the same name here must share one column layout.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _columns = new ConcurrentDictionary<string, int> (StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, int> _parts = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public MmsReader(ILogger logger, ISmsHelper helper, Context context, IConversationColumnNames columnNames, IFeatureVersionVerificator featureVerificator, IPermissionManager permissionManager)
        {
            _logger = logger;
            _helper = helper;
            _applicationContext = context;
            _columnNames = columnNames;
            _featureVerificator = featureVerificator;
            _permissionManager = permissionManager;
        }

        /// <summary>
        /// Maps the caller's current cursor row to a new PhoneSms without moving the cursor. A Read
        /// value of 0 marks the message as new, and any exception is logged and yields null instead
        /// of a partial message.
        /// </summary>
        public PhoneSms ReadMmsId(IContentResolverCursor cursor, IConversationColumnNames columnNames)

        {
            try
            {
                var result = new PhoneSms();
                result.Id = cursor.GetIntEx(this.GetColumnIndex(cursor, columnNames.Id));
                result.IsNew = cursor.GetIntEx(this.GetColumnIndex(cursor, columnNames.Read)) == 0;
                result.Subject = cursor.GetStringEx(this.GetColumnIndex(cursor, columnNames.Subject));
                result.IsMms = true;
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "MmsReader -> Failed to read MMS id, or read/unread status");
            }
            return null;
        }

        /// <summary>
        /// Expects message.Id to be set already, as ReadMmsId does. Returns false without logging
        /// when permissions are missing, and a later failing step can leave the message partly
        /// filled.
        /// </summary>
        public bool TryReadMmsData(IContentResolver contentRessolver, PhoneSms message)
        {
            if(!_permissionManager.HasAllPermissions())
            {
                return false;
            }

            // The folder is read first because GetMmsAddress picks the address type from
            // message.Folder, and the timestamp choice depends on it too.
            if (!this.ReadMmsFolder(contentRessolver, message))
            {
                return false;
            }

            if (!this.ReadMmsAddress(contentRessolver, message))
            {
                return false;
            }

            if (!this.ReadMmsBody(contentRessolver, message))
            {
                return false;
            }

            if (!this.ReadMmsTimeStamp(contentRessolver, message))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the text of the message's plain-text parts in message.Body. A
        /// LackPermissionsException is rethrown with a prefixed message, and other failures are
        /// logged and return false.
        /// </summary>
        private bool ReadMmsBody(IContentResolver contentRessolver, PhoneSms message)
        {
            try
            {
                var body = GetTextBody(message.Id, contentRessolver);
                // With reading support the text is stored as is, even when empty; without it the
                // text is wrapped in a localized resource message, or replaced by another one when
                // it is empty.
                if (_featureVerificator.HasReadingMmsSupport())
                {
                    message.Body = body;
                }
                else
                {
                    if (string.IsNullOrEmpty(body))
                    {
                        message.Body = _applicationContext.Resources.GetString(Resource.String.SmsStatusViewFragmentLackRequiredPermissionsBodyIfEmpty);
                    } 
                    else
                    {
                        // The resource string is used as a format pattern, with the body as its
                        // single argument.
                        message.Body = string.Format(_applicationContext.Resources.GetString(Resource.String.SmsStatusViewFragmentLackRequiredPermissionsBody), body);
                    }
                }

            }
            catch(LackPermissionsException ex)
            {
                throw new LackPermissionsException($"Error while quiring for results: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "MmsReader -> Failed to read Body ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the sender or recipient address chosen by folder. A SecurityException becomes
        /// LackPermissionsException, and any other failure is logged and returns false.
        /// </summary>
        private bool ReadMmsAddress(IContentResolver contentRessolver, PhoneSms message)
        {
            try
            {
                message.PhoneNumber = GetMmsAddress(contentRessolver, message.Id, message.Folder);
            }
            catch (SecurityException ex)
            {
                throw new LackPermissionsException($"Error while quiring for results: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "MmsReader -> Failed to read MMS address ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when GetMmsSendReceiveTime signals a missing message row with -1, or when the
        /// query throws a non-permission exception, which is logged.
        /// </summary>
        private bool ReadMmsTimeStamp(IContentResolver contentRessolver, PhoneSms message)
        {
            try
            {
                message.SentReceiveDateUnixTicks = GetMmsSendReceiveTime(contentRessolver, message);
                if (message.SentReceiveDateUnixTicks == -1)
                {
                    return false;
                }

            }
            catch (SecurityException ex)
            {
                throw new LackPermissionsException($"Error while quiring for results: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error(
                    ex,
                    "MmsReader -> Failed to read Sent/Inbox folder ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first non-null address of the wanted type, or an empty string if there is
        /// none. Type 0x97 is used for sent messages and 0x89 for all other folders. Dashes are
        /// removed from values that are then numeric, keeping a leading zero or plus sign, so
        /// "555-1234" becomes "5551234". Values that are not numeric, such as "+1 555", are kept as
        /// they are.
        /// </summary>
        public string GetMmsAddress(IContentResolver contentResolver, int mmsId, SmsType folder)
        {
            var address = string.Empty;
            var typeCode = folder == SmsType.Sent ? (int)PduHeaders.To : (int)PduHeaders.From;
            // Queries the per-message address table, filtered by the type code picked above.
            using (var cursor = contentResolver.Query(
                string.Format("content://mms/{0}/addr", mmsId),
                null,
                "type=" + typeCode,
                null,
                null))
            {
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        do
                        {
                            var possibleAddress = cursor.GetStringEx(cursor.GetColumnIndex("address"));
                            if (possibleAddress == null)
                            {
                                // Inside a do-while, continue jumps to MoveToNext, so a null
                                // address moves on to the next row rather than ending the search.
                                continue;
                            }
                            var withoutDashes = possibleAddress.Replace("-", string.Empty);
                            address = long.TryParse(withoutDashes, out _) ? withoutDashes : possibleAddress;
                            // Only the first non-null address is used.
                            break;
                        } while (cursor.MoveToNext());
                    }
                }
                finally
                {
                    cursor?.Close();
                }
            }

            return address;
        }

        /// <summary>
        /// Reads the msg_box value of the row whose _id matches, and maps it to an SmsType through
        /// CommonSmsConstants.GetCorrectSmsType; only the first row is read.
        /// </summary>
        public SmsType GetMmsFolder(IContentResolver contentResolver, int mmsId)
        {
            using (var cursor = contentResolver.Query(
                "content://mms",
                new[] { "_id, msg_box" },
                "_id=" + mmsId,
                null,
                null))
            {
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        var typeCode = cursor.GetIntEx(this.GetColumnIndex(cursor, "msg_box"));
                        return CommonSmsConstants.GetCorrectSmsType(typeCode);
                    }
                }
                finally
                {
                    cursor?.Close();
                }
            }
            // Returned when no row matches, so callers must check for it.
            return SmsType.Unknown;
        }

        /// <summary>
        /// Example: 1,500,000,000 is below the barrier, so it is treated as seconds and becomes
        /// 1,500,000,000,000; 1,500,000,000,000 is at or above it and is returned unchanged.
        /// </summary>
        public long GetNormalizedMmsTime(long time)
        {
            if (time >= MillisecondsBarier)
            {
                return time;
            }
            return time * 1000;
        }

        /// <summary>
        /// Lists every part row whose mid matches the message, with its _id, its ct content type
        /// and its cl name, and returns an empty list when the cursor is null or has no rows. It
        /// queries through the application context's resolver and reads column indexes without the
        /// caches. A SecurityException is rethrown as LackPermissionsException, and other
        /// exceptions propagate.
        /// </summary>
        public List<MmsContentItem> GetMmsContentDescriptions(int messageId)
        {
            try
            {
                List<MmsContentItem> result = new List<MmsContentItem>();
                var selection = ("mid=" + messageId);
                using (var cursor = _applicationContext.ContentResolver.Query(Android.Net.Uri.Parse("content://mms/part"), null, selection, null, null))
                {
                    try
                    {
                        if (cursor != null && cursor.MoveToFirst())
                        {
                            do
                            {
                                var id = cursor.GetIntEx(cursor.GetColumnIndex("_id"));
                                var contentType = cursor.GetStringEx(cursor.GetColumnIndex("ct"));
                                var partName = cursor.GetStringEx(cursor.GetColumnIndex("cl"));
                                result.Add(new MmsContentItem()
                                {
                                    PartId = id,
                                    ContentType = contentType,
                                    PartName = partName
                                });
                            }
                            while (cursor.MoveToNext());
                        }
                    }
                    finally
                    {
                        cursor?.Close();
                    }
                }


                return result;
            }
            catch (Java.Lang.SecurityException securityException)
            {
                throw new LackPermissionsException($"Error while quiring for MMS results: {securityException.Message}");

            }
        }

        /// <summary>
        /// Streams the bytes of the part addressed by partId alone. Returns null when the provider
        /// gives no stream or when an IOException occurs, which is logged as a warning, and turns a
        /// SecurityException into LackPermissionsException.
        /// </summary>
        public async Task<byte[]> GetMmsContentPart(int messageId, int partId, string contentType, CancellationToken token)
        {
            try
            {
                var partURI = "content://mms/part/" + partId;
                using (var stream = _applicationContext.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(partURI)))
                {
                    if (stream != null)
                    {
                        return await ReadBytesAsync(stream, token);
                    }
                }
            }
            catch (IOException ioException)
            {
                _logger.Warning(
                    ioException,
                    $"MmsReader -> Failed to read MMS part");
            }
            catch (SecurityException securityException)
            {
                throw new LackPermissionsException($"Error while quiring for MMS content parts: {securityException.Message}");
            }

            return null;
        }

        /// <summary>
        /// Reads the date and sent-date columns of the message row, lets the helper choose between
        /// them by folder, and normalizes the result to milliseconds. Returns -1 when the row is
        /// missing, which ReadMmsTimeStamp treats as failure.
        /// </summary>
        public long GetMmsSendReceiveTime(IContentResolver contentResolver, PhoneSms message)
        {
            using (var cursor = contentResolver.Query(string.Format("content://mms/{0}/", message.Id), new[] { _columnNames.DateSent, _columnNames.Date }, null, null, null))
            {
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        var recd = cursor.GetLongEx(GetColumnIndex(cursor, _columnNames.Date));
                        var sentd = cursor.GetLongEx(GetColumnIndex(cursor, _columnNames.DateSent));
                        var unixTime = _helper.GetSentReceivedDateInUnixTime(message.Folder, recd, sentd);
                        return GetNormalizedMmsTime(unixTime);
                    }
                }
                finally
                {
                    cursor?.Close();
                }
            }

            return -1;
        }


        /// <summary>
        /// Sets message.Folder. An Unknown folder returns false without logging, a
        /// SecurityException becomes LackPermissionsException, and other errors are logged.
        /// </summary>
        public bool ReadMmsFolder(IContentResolver contentRessolver, PhoneSms message)
        {
            try
            {
                var folder = GetMmsFolder(contentRessolver, message.Id);
                if (folder == SmsType.Unknown)
                {
                    return false;
                }
                message.Folder = folder;
            }
            catch (SecurityException securityException)
            {
                throw new LackPermissionsException($"Error while quiring for MMS content parts: {securityException.Message}");
            }
            catch (Exception exception)
            {
                _logger.Error(
                    exception,
                    "MmsReader -> Failed to read Sent/Inbox folder ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a stored text part as UTF-8, line by line, and appends the lines with no
        /// separator, so "Hi\nthere" comes back as "Hithere". An IOException is swallowed and the
        /// text read so far is returned, and a null stream yields an empty string.
        /// </summary>
        protected String GetMmsText(IContentResolver contentResolver, string partId)
        {
            Stream inputStream = null;
            StringBuilder output = new StringBuilder();
            try
            {
                inputStream = contentResolver.OpenInputStream("content://mms/part/" + partId);
                if (inputStream != null)
                {
                    using (var inputStreamReader = new InputStreamReader(inputStream, "UTF-8"))
                    using (var reader = new BufferedReader(inputStreamReader))
                    {
                        var temp = reader.ReadLine();
                        while (temp != null)
                        {
                            output.Append(temp);
                            temp = reader.ReadLine();
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                // The stream is closed here even when opening the reader or reading failed, and
                // errors from closing are ignored.
                if (inputStream != null)
                {
                    try
                    {
                        inputStream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            return output.ToString();
        }

        private int GetColumnIndex(IContentResolverCursor cursor, string columnName)
        {
            return GetColumnIndex(cursor, columnName, _columns);
        }

        private int GetPartColumnIndex(IContentResolverCursor cursor, string columnName)
        {
            return GetColumnIndex(cursor, columnName, _parts);
        }

        /// <summary>
        /// Returns the cached index for the name, or asks the cursor and caches its answer.
        /// </summary>
        private int GetColumnIndex(IContentResolverCursor cursor, string columnName, ConcurrentDictionary<string, int> columns)
        {
            if (columns.TryGetValue(columnName, out int value))
            {
                return value;
            }

            value = cursor.GetColumnIndex(columnName);
            // TryAdd leaves an entry that another thread added in place; this call still returns
            // the index it looked up itself.
            columns.TryAdd(columnName, value);
            return value;
        }

        /// <summary>
        /// Collects the text of every part whose ct is exactly "text/plain" and joins the results.
        /// Example: parts "Hi" and "Bye" give "\nHi\n\n --------------------\n\nBye\n", a single
        /// "Hi" gives "\nHi", and no text gives an empty string.
        /// </summary>
        private String GetTextBody(int mmsId, IContentResolver contentResolver)
        {
            string selection = "mid=" + mmsId;

            List<string> bodies = new List<string>();
            using (var cursor = contentResolver.Query("content://mms/part", null, selection, null, null))
            {
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        do
                        {
                            var partId = cursor.GetStringEx(GetPartColumnIndex(cursor, "_id"));
                            var type = cursor.GetStringEx(GetPartColumnIndex(cursor, "ct"));
                            var body = string.Empty;
                            // A content type with parameters, such as "text/plain; charset=utf-8",
                            // does not match this ordinal comparison, so that part is skipped.
                            if ("text/plain" == type)
                            {
                                var data = cursor.GetString(GetPartColumnIndex(cursor, "_data"));

                                // A non-null _data means the text is stored as a file and is read
                                // through the part stream; otherwise the text is inline in the
                                // text column.
                                if (data != null)
                                {
                                    body = GetMmsText(contentResolver, partId);
                                }
                                else
                                {
                                    body = cursor.GetString(GetPartColumnIndex(cursor, "text"));
                                }
                            }

                            // Empty parts are dropped so they add no separators to the joined
                            // result.
                            if (!string.IsNullOrEmpty(body))
                            {
                                bodies.Add(body);
                            }
                        }
                        while (cursor.MoveToNext());
                    }
                }
                finally
                {
                    cursor?.Close();
                }
            }

            if (bodies.Count > 1)
            {

                return "\n" + string.Join("\n\n --------------------\n\n", bodies) + "\n";
            }
            var singleBody = bodies.FirstOrDefault();
            if (!string.IsNullOrEmpty(singleBody))
            {
                return "\n" + singleBody;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the stream into memory in 1024-byte chunks until ReadAsync returns 0 or the
        /// stream can no longer be read, passing the token to each ReadAsync call.
        /// </summary>
        private async Task<byte[]> ReadBytesAsync(System.IO.Stream stream, CancellationToken token)
        {
            byte[] buffer = new byte[1024];

            using (ByteArrayOutputStream result = new ByteArrayOutputStream())
            {
                int bytes, count = 0;

                while (stream.CanRead && (bytes = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                {
                    await result.WriteAsync(buffer, 0, bytes);

                    count += bytes;
                }


                return result.ToByteArray();
            }
        }
    }
}
