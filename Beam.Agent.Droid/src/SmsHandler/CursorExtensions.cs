/*
 * Reads cursor columns with a guard for missing ones. An index of -1, which Android returns for an
 * unknown column name, yields the type's default (null or 0) without calling into the cursor.
 */
using Android.Database;

namespace Beam.Agent.Droid.SmsHandler
{
    public static class CursorExtensions
    {
        public static string GetStringEx(this ICursor cursor, int index)
        {
            return GetValue<string>(cursor.GetString, index);
        }

        public static long GetLongEx(this ICursor cursor, int index)
        {
            return GetValue<long>(cursor.GetLong, index);
        }

        public static int GetIntEx(this ICursor cursor, int index)
        {
            return GetValue<int>(cursor.GetInt, index);
        }

        /// <summary>
        /// Any negative index takes the default path. For example, GetIntEx with -1 returns 0,
        /// which cannot be told apart from a stored 0.
        /// </summary>
        private static T GetValue<T>(System.Func<int, T> func, int index)
        {
            if (index > -1)
            {
                return (func.Invoke(index));
            }

            return default;
        }
    }
}
