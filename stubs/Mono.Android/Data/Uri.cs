// Stand-in for Mono.Android (Xamarin.Android): Android.Net.Uri and Android.Content.ContentUris. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Net
{
    /// <summary>
    /// An immutable URI reference kept as its string form, split into scheme, authority, path and
    /// query the way android.net.Uri does for hierarchical URIs.
    /// </summary>
    public class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _uriString;

        internal Uri(string uriString)
        {
            _uriString = uriString;
            int schemeEnd = uriString.IndexOf(':');
            int firstSpecial = uriString.IndexOfAny(new[] { '/', '?', '#' });
            string rest = uriString;
            if (schemeEnd > 0 && (firstSpecial < 0 || schemeEnd < firstSpecial))
            {
                Scheme = uriString.Substring(0, schemeEnd);
                rest = uriString.Substring(schemeEnd + 1);
            }

            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                rest = rest.Substring(0, hash);
            }

            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                rest = rest.Substring(2);
                int end = rest.IndexOfAny(new[] { '/', '?' });
                Authority = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? string.Empty : rest.Substring(end);
            }

            int question = rest.IndexOf('?');
            if (question >= 0)
            {
                Query = rest.Substring(question + 1);
                rest = rest.Substring(0, question);
            }

            PathSegments = rest.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();
        }

        /// <summary>Scheme without ":", e.g. "content"; null for a relative reference.</summary>
        internal string Scheme { get; }

        /// <summary>Authority of a hierarchical URI, e.g. "mms-sms"; null when there is none.</summary>
        internal string Authority { get; }

        /// <summary>Encoded query without "?", or null.</summary>
        internal string Query { get; }

        /// <summary>Decoded path segments; empty segments (trailing "/") are dropped, as Android does.</summary>
        internal IReadOnlyList<string> PathSegments { get; }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new Java.Lang.NullPointerException("uriString");
            }

            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            var text = scheme + ":" + System.Uri.EscapeDataString(ssp ?? string.Empty);
            if (fragment != null)
            {
                text += "#" + System.Uri.EscapeDataString(fragment);
            }

            return new Uri(text);
        }

        public override string ToString()
        {
            return _uriString;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other._uriString == _uriString;
        }

        public override int GetHashCode()
        {
            return _uriString.GetHashCode();
        }
    }
}

namespace Android.Content
{
    public static class ContentUris
    {
        /// <summary>Appends "/id" to the path, keeping any query and fragment after it.</summary>
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            var text = contentUri.ToString();
            int cut = text.IndexOfAny(new[] { '?', '#' });
            var head = cut < 0 ? text : text.Substring(0, cut);
            var tail = cut < 0 ? string.Empty : text.Substring(cut);
            if (!head.EndsWith("/", StringComparison.Ordinal))
            {
                head += "/";
            }

            return Android.Net.Uri.Parse(head + id.ToString(System.Globalization.CultureInfo.InvariantCulture) + tail);
        }
    }
}
