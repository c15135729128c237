// Stand-in for the Android device's telephony content provider (Mono.Android stand-in, device side): the SMS/MMS store
// behind content://sms, content://mms and content://mms-sms, kept in SQLite. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Database;
using Microsoft.Data.Sqlite;

namespace PhoneStandIn
{
    /// <summary>
    /// The phone's message database, <see cref="FileName"/> in <see cref="PhoneOptions.DataFolder"/>. Tables and
    /// columns follow Android's telephony provider: sms, pdu, addr, part, threads, canonical_addresses, plus the
    /// view conversation_messages (sms and non-draft pdu rows, MMS date in ms). Triggers keep each threads row in
    /// step with its messages, so rows inserted with plain SQL (with a thread_id) update their thread too.
    /// </summary>
    public sealed class SmsStore
    {
        public const string FileName = "sms.db";
        private const string MultipartRelated = "application/vnd.wap.multipart.related";

        private static readonly object SyncRoot = new object();
        private static SmsStore _current;

        /// <summary>Columns of the conversation_messages view; other names asked of a union URI read as NULL.</summary>
        private static readonly string[] UnionColumns =
        {
            "_id", "thread_id", "address", "body", "date", "date_sent", "read", "type", "status", "error_code",
            "protocol", "ct_t", "sub", "msg_box", "transport_type"
        };

        private static readonly Dictionary<string, int> SmsFolders = new Dictionary<string, int>
        {
            { "inbox", 1 }, { "sent", 2 }, { "draft", 3 }, { "outbox", 4 }, { "failed", 5 }, { "queued", 6 }
        };

        private static readonly Dictionary<string, int> MmsFolders = new Dictionary<string, int>
        {
            { "inbox", 1 }, { "sent", 2 }, { "drafts", 3 }, { "outbox", 4 }
        };

        private const string Schema = @"
PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS canonical_addresses (_id INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT);
CREATE TABLE IF NOT EXISTS threads (_id INTEGER PRIMARY KEY AUTOINCREMENT, date INTEGER DEFAULT 0,
    message_count INTEGER DEFAULT 0, recipient_ids TEXT, snippet TEXT, snippet_cs INTEGER DEFAULT 0,
    read INTEGER DEFAULT 1, archived INTEGER DEFAULT 0, type INTEGER DEFAULT 0, error INTEGER DEFAULT 0,
    has_attachment INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS sms (_id INTEGER PRIMARY KEY AUTOINCREMENT, thread_id INTEGER, address TEXT,
    person INTEGER, date INTEGER, date_sent INTEGER DEFAULT 0, protocol INTEGER, read INTEGER DEFAULT 0,
    status INTEGER DEFAULT -1, type INTEGER, subject TEXT, body TEXT, service_center TEXT,
    locked INTEGER DEFAULT 0, error_code INTEGER DEFAULT 0, seen INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS pdu (_id INTEGER PRIMARY KEY AUTOINCREMENT, thread_id INTEGER, date INTEGER,
    date_sent INTEGER DEFAULT 0, msg_box INTEGER, read INTEGER DEFAULT 0, seen INTEGER DEFAULT 0, sub TEXT,
    sub_cs INTEGER, ct_t TEXT, m_type INTEGER, m_size INTEGER, text_only INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS addr (_id INTEGER PRIMARY KEY AUTOINCREMENT, msg_id INTEGER, contact_id INTEGER,
    address TEXT, type INTEGER, charset INTEGER);
CREATE TABLE IF NOT EXISTS part (_id INTEGER PRIMARY KEY AUTOINCREMENT, mid INTEGER, seq INTEGER DEFAULT 0,
    ct TEXT, name TEXT, chset INTEGER, cid TEXT, cl TEXT, _data TEXT, text TEXT);
CREATE VIEW IF NOT EXISTS conversation_messages AS
    SELECT _id, thread_id, address, body, date, date_sent, read, type, status, error_code, protocol,
        NULL AS ct_t, NULL AS sub, NULL AS msg_box, 'sms' AS transport_type FROM sms
    UNION ALL
    SELECT _id, thread_id, NULL, NULL, date * 1000, date_sent, read, NULL, NULL, NULL, NULL,
        ct_t, sub, msg_box, 'mms' FROM pdu WHERE msg_box <> 3;";

        private const string ThreadUpdate = @"
    UPDATE threads SET
        date = COALESCE((SELECT MAX(date) FROM conversation_messages WHERE thread_id = threads._id), date),
        message_count = (SELECT COUNT(*) FROM conversation_messages WHERE thread_id = threads._id),
        snippet = (SELECT COALESCE(body, sub) FROM conversation_messages WHERE thread_id = threads._id
            ORDER BY date DESC, _id DESC LIMIT 1),
        read = CASE WHEN EXISTS (SELECT 1 FROM conversation_messages WHERE thread_id = threads._id AND read = 0)
            THEN 0 ELSE 1 END
    WHERE _id = {0}.thread_id;";

        private readonly object _writeLock = new object();
        private readonly string _connectionString;

        /// <summary>Opens (creating if needed) the store at the given database file.</summary>
        public SmsStore(string databasePath)
        {
            DatabasePath = Path.GetFullPath(databasePath);
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            _connectionString = new SqliteConnectionStringBuilder { DataSource = DatabasePath, Mode = SqliteOpenMode.ReadWriteCreate }.ToString();
            var sql = Schema;
            foreach (var table in new[] { "sms", "pdu" })
            {
                foreach (var (when, row) in new[] { ("INSERT", "NEW"), ("UPDATE", "NEW"), ("DELETE", "OLD") })
                {
                    sql += $"\nCREATE TRIGGER IF NOT EXISTS {table}_{when.ToLowerInvariant()}_thread AFTER {when} ON {table} BEGIN"
                        + string.Format(CultureInfo.InvariantCulture, ThreadUpdate, row) + " END;";
                }
            }

            using (var connection = Open())
            {
                Execute(connection, sql);
            }
        }

        /// <summary>The store of the booted phone: DataFolder/sms.db.</summary>
        public static SmsStore Current
        {
            get
            {
                lock (SyncRoot)
                {
                    var folder = Device.Options?.DataFolder ?? throw new InvalidOperationException("The phone is not booted (no DataFolder).");
                    var path = Path.GetFullPath(Path.Combine(folder, FileName));
                    if (_current == null || _current.DatabasePath != path)
                    {
                        _current = new SmsStore(path);
                    }

                    return _current;
                }
            }
        }

        public string DatabasePath { get; }

        /// <summary>Current wall-clock time in Unix milliseconds, as the provider stores dates.</summary>
        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>Inserts an SMS row into its address's thread and notifies content://sms/{id} and content://mms-sms/.</summary>
        public long InsertSms(string address, string body, int type, long date, long dateSent, int read, int? protocol)
        {
            long id;
            lock (_writeLock)
            {
                using (var connection = Open())
                using (var transaction = connection.BeginTransaction())
                {
                    var threadId = GetOrCreateThreadId(connection, address);
                    id = Insert(connection, "sms", ("thread_id", threadId), ("address", address), ("body", body), ("type", type),
                        ("date", date), ("date_sent", dateSent), ("read", read), ("seen", read), ("protocol", protocol));
                    transaction.Commit();
                }
            }

            NotifyChange("content://sms/" + id);
            return id;
        }

        /// <summary>
        /// Inserts a complete MMS: pdu (date in seconds, ct_t multipart/related), its FROM (137) and TO (151) addr
        /// rows, a text/plain part when <paramref name="text"/> is given (text column), and one part per attachment
        /// whose bytes go to a file named in _data. msgBox 1 = inbox, 2 = sent. Notifies content://mms/{id}.
        /// </summary>
        public long InsertMms(string address, int msgBox, string subject, string text, long dateSeconds,
            IEnumerable<(string ContentType, byte[] Data)> attachments = null)
        {
            long id;
            lock (_writeLock)
            {
                using (var connection = Open())
                using (var transaction = connection.BeginTransaction())
                {
                    var threadId = GetOrCreateThreadId(connection, address);
                    var read = msgBox == 1 ? 0 : 1;
                    id = Insert(connection, "pdu", ("thread_id", threadId), ("date", dateSeconds), ("date_sent", dateSeconds),
                        ("msg_box", msgBox), ("read", read), ("seen", read), ("sub", subject), ("ct_t", MultipartRelated),
                        ("m_type", msgBox == 1 ? 132 : 128));
                    var ownNumber = Device.Options?.OwnNumber ?? "insert-address-token";
                    Insert(connection, "addr", ("msg_id", id), ("address", msgBox == 1 ? address : ownNumber), ("type", 137), ("charset", 106));
                    Insert(connection, "addr", ("msg_id", id), ("address", msgBox == 1 ? ownNumber : address), ("type", 151), ("charset", 106));
                    int seq = 0;
                    if (text != null)
                    {
                        Insert(connection, "part", ("mid", id), ("seq", seq++), ("ct", "text/plain"), ("chset", 106), ("cl", "text_0.txt"), ("text", text));
                    }

                    foreach (var (contentType, data) in attachments ?? Enumerable.Empty<(string, byte[])>())
                    {
                        var folder = Path.Combine(Path.GetDirectoryName(DatabasePath), "mms_parts");
                        Directory.CreateDirectory(folder);
                        var file = Path.Combine(folder, "PART_" + Guid.NewGuid().ToString("N"));
                        File.WriteAllBytes(file, data);
                        Insert(connection, "part", ("mid", id), ("seq", seq), ("ct", contentType), ("cl", "part_" + seq + ".dat"), ("_data", file));
                        seq++;
                    }

                    transaction.Commit();
                }
            }

            NotifyChange("content://mms/" + id);
            return id;
        }

        /// <summary>The thread of a single-recipient conversation, created (with its canonical address) when missing.</summary>
        public long GetOrCreateThreadId(string address)
        {
            lock (_writeLock)
            {
                using (var connection = Open())
                {
                    return GetOrCreateThreadId(connection, address);
                }
            }
        }

        /// <summary>Notifies the observers of the given URI and of content://mms-sms/, as the provider does on every change.</summary>
        private static void NotifyChange(string uri)
        {
            Android.Content.ContentResolver.Instance.NotifyChange(Android.Net.Uri.Parse(uri));
            Android.Content.ContentResolver.Instance.NotifyChange(Android.Net.Uri.Parse("content://mms-sms/"));
        }

        /// <summary>
        /// Runs a provider query. Returns null for an authority this store does not serve; throws ArgumentException
        /// for an unknown path and SqliteException for SQL errors (e.g. unknown columns of table-backed URIs).
        /// </summary>
        internal ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string sortOrder)
        {
            var route = Resolve(uri);
            if (route == null)
            {
                return null;
            }

            string columns;
            if (projection == null || projection.Length == 0)
            {
                columns = "*";
            }
            else if (route.IsUnion)
            {
                columns = string.Join(",", projection.Select(p => Regex.IsMatch(p, "^[A-Za-z_][A-Za-z0-9_]*$")
                    && !UnionColumns.Contains(p, StringComparer.OrdinalIgnoreCase) ? "NULL AS " + p : p));
            }
            else
            {
                columns = string.Join(",", projection);
            }

            var sql = "SELECT " + columns + " FROM " + route.Source;
            var conditions = new List<string>();
            if (route.Filter != null)
            {
                conditions.Add(route.Filter);
            }

            if (!string.IsNullOrWhiteSpace(selection))
            {
                conditions.Add("(" + selection + ")");
            }

            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }

            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                sql += " ORDER BY " + sortOrder;
            }

            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < route.Args.Count; i++)
                {
                    command.Parameters.AddWithValue("$a" + i, route.Args[i]);
                }

                using (var reader = command.ExecuteReader())
                {
                    var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }

                        rows.Add(row);
                    }

                    return new RowCursor(names, rows);
                }
            }
        }

        /// <summary>Opens the bytes of content://mms/part/{id}: the file named by the part's _data (absolute or relative to the store's folder).</summary>
        internal Stream OpenPart(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (uri.Authority != "mms" || segments.Count != 2 || segments[0] != "part" || !long.TryParse(segments[1], out var partId))
            {
                throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);
            }

            string data;
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT _data FROM part WHERE _id = $id";
                command.Parameters.AddWithValue("$id", partId);
                data = command.ExecuteScalar() as string;
            }

            var path = data == null ? null : Path.Combine(Path.GetDirectoryName(DatabasePath), data);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No entry for " + uri);
            }

            return File.OpenRead(path);
        }

        private sealed class Route
        {
            public string Source;
            public bool IsUnion;
            public string Filter;
            public List<object> Args = new List<object>();

            public Route(string source, bool isUnion = false)
            {
                Source = source;
                IsUnion = isUnion;
            }

            public Route Where(string column, object value)
            {
                Filter = (Filter == null ? string.Empty : Filter + " AND ") + column + " = $a" + Args.Count;
                Args.Add(value);
                return this;
            }
        }

        private static Route Resolve(Android.Net.Uri uri)
        {
            var s = uri.PathSegments;
            bool IsId(int index) => s.Count > index && long.TryParse(s[index], NumberStyles.None, CultureInfo.InvariantCulture, out _);
            long Id(int index) => long.Parse(s[index], CultureInfo.InvariantCulture);
            switch (uri.Authority)
            {
                case "sms":
                    if (s.Count == 0)
                    {
                        return new Route("sms");
                    }

                    if (s.Count == 1 && IsId(0))
                    {
                        return new Route("sms").Where("_id", Id(0));
                    }

                    if (s.Count <= 2 && SmsFolders.TryGetValue(s[0], out var smsType) && (s.Count == 1 || IsId(1)))
                    {
                        var route = new Route("sms").Where("type", smsType);
                        return s.Count == 2 ? route.Where("_id", Id(1)) : route;
                    }

                    break;
                case "mms":
                    if (s.Count == 0)
                    {
                        return new Route("pdu");
                    }

                    if (s.Count == 1 && IsId(0))
                    {
                        return new Route("pdu").Where("_id", Id(0));
                    }

                    if (s.Count == 1 && MmsFolders.TryGetValue(s[0], out var box))
                    {
                        return new Route("pdu").Where("msg_box", box);
                    }

                    if (s[0] == "part" && (s.Count == 1 || (s.Count == 2 && IsId(1))))
                    {
                        return s.Count == 1 ? new Route("part") : new Route("part").Where("_id", Id(1));
                    }

                    if (s.Count == 2 && IsId(0) && s[1] == "addr")
                    {
                        return new Route("addr").Where("msg_id", Id(0));
                    }

                    if (s.Count == 2 && IsId(0) && s[1] == "part")
                    {
                        return new Route("part").Where("mid", Id(0));
                    }

                    break;
                case "mms-sms":
                    if (s.Count == 1 && s[0] == "conversations")
                    {
                        var simple = (uri.Query ?? string.Empty).Split('&').Contains("simple=true");
                        return simple ? new Route("threads") : new Route("(SELECT " + string.Join(", ", UnionColumns)
                            + " FROM (SELECT *, MAX(date) FROM conversation_messages GROUP BY thread_id))", true);
                    }

                    if (s.Count == 2 && s[0] == "conversations" && IsId(1))
                    {
                        return new Route("conversation_messages", true).Where("thread_id", Id(1));
                    }

                    if (s.Count == 2 && s[0] == "canonical-address" && IsId(1))
                    {
                        return new Route("canonical_addresses").Where("_id", Id(1));
                    }

                    if (s.Count == 1 && s[0] == "canonical-addresses")
                    {
                        return new Route("canonical_addresses");
                    }

                    break;
                default:
                    return null;
            }

            throw new Java.Lang.IllegalArgumentException("Unknown URL " + uri);
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static long Insert(SqliteConnection connection, string table, params (string Column, object Value)[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"INSERT INTO {table} ({string.Join(", ", values.Select(v => v.Column))}) VALUES ("
                    + string.Join(", ", values.Select((v, i) => "$v" + i)) + "); SELECT last_insert_rowid();";
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("$v" + i, values[i].Value ?? DBNull.Value);
                }

                return (long)command.ExecuteScalar();
            }
        }

        private static long GetOrCreateThreadId(SqliteConnection connection, string address)
        {
            long? canonicalId = null;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT _id, address FROM canonical_addresses ORDER BY _id";
                using (var reader = command.ExecuteReader())
                {
                    while (canonicalId == null && reader.Read())
                    {
                        if (!reader.IsDBNull(1) && Radio.SameNumber(reader.GetString(1), address))
                        {
                            canonicalId = reader.GetInt64(0);
                        }
                    }
                }
            }

            var recipientIds = (canonicalId ?? Insert(connection, "canonical_addresses", ("address", address))).ToString(CultureInfo.InvariantCulture);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT _id FROM threads WHERE recipient_ids = $ids";
                command.Parameters.AddWithValue("$ids", recipientIds);
                if (command.ExecuteScalar() is long threadId)
                {
                    return threadId;
                }
            }

            return Insert(connection, "threads", ("date", Now), ("recipient_ids", recipientIds));
        }
    }
}
