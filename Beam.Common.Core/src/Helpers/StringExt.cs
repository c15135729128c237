/*
 * Shortens strings to a maximum length, either by a plain cut or by cutting, trimming trailing
 * whitespace and appending three dots; null and empty input are returned unchanged.
 */
namespace Beam.Common.Core.Helpers
{
    public static class StringExt
    {
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static string TruncateWithDots(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            if (value.Length <= maxLength)
                return value;

            // The dots are added after the cut, so the result can reach maxLength plus three; e.g.
            // "hello world" with 6 gives "hello ", trimmed to "hello", then "hello...".
            string trim = value.Substring(0, maxLength).TrimEnd();
            return string.Format("{0}...", trim);
        }
    }
}
