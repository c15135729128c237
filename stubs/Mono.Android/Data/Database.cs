// Stand-in for Mono.Android (Xamarin.Android): Android.Database.ContentObserver and ICursor. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;
using Android.Runtime;

namespace Android.Database
{
    /// <summary>
    /// Receives change notifications for content URIs. OnChange runs through the Handler given at
    /// construction (its looper's thread), or on a pool thread when there is none.
    /// </summary>
    public abstract class ContentObserver : Java.Lang.Object
    {
        private readonly Handler _handler;

        protected ContentObserver(Handler handler)
        {
            _handler = handler;
        }

        protected ContentObserver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnChange(bool selfChange)
        {
        }

        internal void DispatchChange(bool selfChange)
        {
            if (_handler != null)
            {
                _handler.Post(() => OnChange(selfChange));
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => OnChange(selfChange));
            }
        }
    }

    public interface ICursor : IDisposable
    {
        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        int GetInt(int columnIndex);

        long GetLong(int columnIndex);

        string GetString(int columnIndex);

        string[] GetColumnNames();

        void Close();
    }

    /// <summary>
    /// A cursor over rows already read from SQLite, so no connection stays open while the caller
    /// walks it. Values are SQLite's: long, double, string, byte[] or null.
    /// </summary>
    internal sealed class RowCursor : ICursor
    {
        private readonly string[] _columns;
        private readonly List<object[]> _rows;
        private int _position = -1;
        private bool _closed;

        public RowCursor(string[] columns, List<object[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public bool MoveToFirst()
        {
            return MoveTo(0);
        }

        public bool MoveToNext()
        {
            return MoveTo(_position + 1);
        }

        private bool MoveTo(int position)
        {
            CheckOpen();
            _position = Math.Min(Math.Max(position, -1), _rows.Count);
            return _position >= 0 && _position < _rows.Count;
        }

        /// <summary>Case-insensitive, as on Android; -1 when the cursor has no such column.</summary>
        public int GetColumnIndex(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return -1;
            }

            int dot = columnName.LastIndexOf('.');
            if (dot >= 0)
            {
                columnName = columnName.Substring(dot + 1);
            }

            for (int i = 0; i < _columns.Length; i++)
            {
                if (string.Equals(_columns[i], columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        public int GetInt(int columnIndex)
        {
            return (int)GetLong(columnIndex);
        }

        /// <summary>0 for NULL or text that is not a number.</summary>
        public long GetLong(int columnIndex)
        {
            switch (Get(columnIndex))
            {
                case null:
                    return 0;
                case long l:
                    return l;
                case double d:
                    return (long)d;
                case string s:
                    return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var real) ? (long)real : 0;
                default:
                    return 0;
            }
        }

        /// <summary>Null for NULL; numbers in their text form.</summary>
        public string GetString(int columnIndex)
        {
            switch (Get(columnIndex))
            {
                case null:
                    return null;
                case string s:
                    return s;
                case byte[] bytes:
                    return System.Text.Encoding.UTF8.GetString(bytes);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        public string[] GetColumnNames()
        {
            return (string[])_columns.Clone();
        }

        public void Close()
        {
            _closed = true;
        }

        public void Dispose()
        {
            Close();
        }

        private object Get(int columnIndex)
        {
            CheckOpen();
            if (_position < 0 || _position >= _rows.Count)
            {
                throw new IndexOutOfRangeException($"Index {_position} requested, with a size of {_rows.Count}");
            }

            if (columnIndex < 0 || columnIndex >= _columns.Length)
            {
                throw new IndexOutOfRangeException($"Column index {columnIndex} requested, with {_columns.Length} columns");
            }

            return _rows[_position][columnIndex];
        }

        private void CheckOpen()
        {
            if (_closed)
            {
                throw new InvalidOperationException("Attempting to access a closed cursor.");
            }
        }
    }
}
