/*
 * Wraps the cursor's typed getters so that a negative column index yields the type's default value
 * instead of a read.
 */
using Beam.Common.Core.Sms;
using System;

namespace Beam.Agent.Core.SmsHandler
{
    public static class CursorExtensions
    {
        public static string GetStringEx(this IContentResolverCursor cursor, int index)
        {
            return GetValue(cursor.GetString, index);
        }

        public static long GetLongEx(this IContentResolverCursor cursor, int index)
        {
            return GetValue(cursor.GetLong, index);
        }

        public static int GetIntEx(this IContentResolverCursor cursor, int index)
        {
            return GetValue(cursor.GetInt, index);
        }

        private static T GetValue<T>(Func<int, T> func, int index)
        {
            // Any index of 0 or more is read. A negative index returns null for strings and 0 for
            // long and int, so a caller can't tell a missing column from a stored zero.
            if (index > -1)
            {
                return func(index);
            }
            return default(T);
        }
    }
}
