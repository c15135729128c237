// Stand-in for Mono.Android (Xamarin.Android): Android.OS (Build, Bundle, Handler, SystemClock, IBinder, IParcelable).
// Written from this project's callers.
using System;
using System.Collections.Generic;
using PhoneStandIn;

namespace Android.OS
{
    /// <summary>Facts about the stand-in phone; the manufacturer comes from the phone's options.</summary>
    public static class Build
    {
        public static string Display => "PhoneStandIn.34";

        public static string Manufacturer => Device.Options?.Manufacturer ?? "unknown";

        public static string Model => "Phone stand-in";

        public static class VERSION
        {
            /// <summary>The stand-in is an Android 14 (API 34) phone.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)34;

            public static string Release => "14";
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        S = 31,
    }

    /// <summary>A string-keyed bag of values (intent extras, meta-data).</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal Bundle(IDictionary<string, object> values)
        {
            foreach (var pair in values)
            {
                Values[pair.Key] = pair.Value;
            }
        }

        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }
    }

    /// <summary>Posts work to the looper of the thread that created it; only the main thread has one.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
            if (!Device.IsMainThread)
            {
                throw new Java.Lang.RuntimeException("Can't create handler inside thread " + System.Threading.Thread.CurrentThread.ManagedThreadId + " that has not called Looper.prepare()");
            }
        }

        public bool Post(Action action)
        {
            Device.RunOnMain(action);
            return true;
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the phone booted, including the time the clock was advanced.</summary>
        public static long ElapsedRealtime() => Device.ElapsedRealtime;
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }
}
