/*
 * Wraps an Android cursor behind IContentResolverCursor and forwards each move and read call
 * unchanged, so shared code can walk query results without Android types. Close and Dispose accept
 * a null cursor; the other members use it without a check.
 */
using Android.Database;
using Beam.Agent.Core.SmsHandler;
using System;
using System.Collections.Generic;

namespace Beam.Agent.Droid.SmsHandler
{
    public class ContentResolverCursor : IContentResolverCursor, IDisposable
    {
        private readonly ICursor _cursor;

        public ContentResolverCursor(ICursor cursor)
        {
            _cursor = cursor;
        }

        public bool MoveToFirst()
        {
            return _cursor.MoveToFirst();
        }

        public bool MoveToNext()
        {
            return _cursor.MoveToNext();
        }

        public int GetColumnIndex(string columnName)
        {
            // Android returns -1 for a column the result does not contain, so check the index
            // before passing it to GetString, GetInt or GetLong.
            return _cursor.GetColumnIndex(columnName);
        }

        public string GetString(int index)
        {
            return _cursor.GetString(index);
        }

        public int GetInt(int index)
        {
            return _cursor.GetInt(index);
        }

        public long GetLong(int index)
        {
            return _cursor.GetLong(index);
        }

        public void Close()
        {
            _cursor?.Close();
        }

        public IEnumerable<string> GetColumnNames()
        {
            return _cursor.GetColumnNames();
        }

        public void Dispose()
        {
            _cursor?.Dispose();
        }
    }
}
