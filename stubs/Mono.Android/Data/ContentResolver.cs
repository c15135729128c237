// Stand-in for Mono.Android (Xamarin.Android): Android.Content.ContentResolver, serving the telephony provider
// (content://sms, content://mms, content://mms-sms) from PhoneStandIn.SmsStore. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;
using PhoneStandIn;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        private const string ReadSms = "android.permission.READ_SMS";
        private static readonly string[] TelephonyAuthorities = { "sms", "mms", "mms-sms" };
        private readonly List<(Android.Net.Uri Uri, bool Descendants, ContentObserver Observer)> _observers =
            new List<(Android.Net.Uri, bool, ContentObserver)>();

        internal ContentResolver()
        {
        }

        /// <summary>The one resolver of the phone (Context.ContentResolver returns it).</summary>
        internal static ContentResolver Instance { get; } = new ContentResolver();

        /// <summary>
        /// Selection, sort order and each projection item are pasted into the SQL as given. Returns null when no
        /// provider serves the URI's authority.
        /// </summary>
        public Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (selectionArgs != null && selectionArgs.Length > 0)
            {
                throw new NotSupportedException("ContentResolver.Query with selectionArgs");
            }

            if (!IsTelephony(uri))
            {
                return null;
            }

            CheckReadSms(uri);
            return SmsStore.Current.Query(uri, projection, selection, sortOrder);
        }

        /// <summary>The bytes of an MMS part, content://mms/part/{id}.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (!IsTelephony(uri))
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }

            CheckReadSms(uri);
            return SmsStore.Current.OpenPart(uri);
        }

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, ContentObserver observer)
        {
            if (uri == null || observer == null)
            {
                throw new ArgumentNullException(uri == null ? nameof(uri) : nameof(observer));
            }

            lock (_observers)
            {
                _observers.Add((uri, notifyForDescendants, observer));
            }
        }

        public void UnregisterContentObserver(ContentObserver observer)
        {
            lock (_observers)
            {
                _observers.RemoveAll(o => ReferenceEquals(o.Observer, observer));
            }
        }

        /// <summary>
        /// Tells each matching observer through its handler. An observer matches when it is registered on the same
        /// authority and its path is the notified path, a descendant of it, or (with notifyForDescendants) an ancestor.
        /// </summary>
        internal void NotifyChange(Android.Net.Uri uri)
        {
            List<ContentObserver> targets;
            lock (_observers)
            {
                targets = _observers.Where(o => Matches(o.Uri, o.Descendants, uri)).Select(o => o.Observer).Distinct().ToList();
            }

            foreach (var observer in targets)
            {
                observer.DispatchChange(false);
            }
        }

        private static bool Matches(Android.Net.Uri registered, bool descendants, Android.Net.Uri changed)
        {
            if (!string.Equals(registered.Scheme, changed.Scheme, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(registered.Authority, changed.Authority, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var r = registered.PathSegments;
            var c = changed.PathSegments;
            int common = Math.Min(r.Count, c.Count);
            for (int i = 0; i < common; i++)
            {
                if (r[i] != c[i])
                {
                    return false;
                }
            }

            return r.Count >= c.Count || descendants;
        }

        private static bool IsTelephony(Android.Net.Uri uri)
        {
            return uri != null && uri.Scheme == "content" && TelephonyAuthorities.Contains(uri.Authority);
        }

        private static void CheckReadSms(Android.Net.Uri uri)
        {
            if (!Device.IsPermissionGranted(ReadSms))
            {
                throw new Java.Lang.SecurityException($"Permission Denial: reading {uri} requires {ReadSms}");
            }
        }
    }
}
