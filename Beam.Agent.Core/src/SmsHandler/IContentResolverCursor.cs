using System;
using System.Collections.Generic;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Cursor over a content query; column indexes from GetColumnIndex are passed to the Get
    /// methods, and the cursor must be disposed or closed after use.
    /// </summary>
    public interface IContentResolverCursor : IDisposable
    {
        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        string GetString(int index);

        int GetInt(int index);

        long GetLong(int index);

        void Close();

        IEnumerable<string> GetColumnNames();
    }
}
