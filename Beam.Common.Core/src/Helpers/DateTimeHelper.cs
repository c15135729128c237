using System;

namespace Beam.Common.Core.Helpers
{
    public class DateTimeHelper
    {
        /// <summary>
        /// Multiplier between seconds and milliseconds, e.g. 1700000000 s becomes 1700000000000 ms.
        /// </summary>
        public const int SqliteUnixTimeMultiplicator = 1000;

        /// <summary>
        /// Returns UTC DateTime by unix time in milliseconds.
        /// </summary>
        public static DateTime FromUnixTime(long unixTimeMillis)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return unixStart.AddMilliseconds(unixTimeMillis);
        }

        /// <summary>
        /// Returns unix time from DateTime in milliseconds.
        /// </summary>
        public static long GetUnixTimestampMillis(DateTime dateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(dateTime - unixStart).TotalMilliseconds;
        }

        /// <summary>
        /// Returns unix time from DateTime in seconds.
        /// </summary>
        public static long GetUnixTimestampSeconds(DateTime dateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(dateTime - unixStart).TotalSeconds;
        }

        /// <summary>
        /// When both values are equal, the first argument is returned.
        /// </summary>
        public static DateTime Max(DateTime dateTime1, DateTime dateTime2)
        {
            return dateTime1 > dateTime2 ? dateTime1 : dateTime2;
        }
    }
}
