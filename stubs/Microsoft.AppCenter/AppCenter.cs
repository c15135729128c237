// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: a recorder that appends what it is sent to
// <phone data folder>/appcenter.log and sends nothing. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Start and enable state. Events and errors are recorded only for a started service while
    /// enabled, as the real service drops them otherwise.
    /// </summary>
    public class AppCenter
    {
        private static readonly object SyncRoot = new object();
        private static readonly HashSet<Type> StartedServices = new HashSet<Type>();
        private static bool _enabled = true;

        public static void Start(string appSecret, params Type[] services)
        {
            lock (SyncRoot)
            {
                StartedServices.UnionWith(services);
                Append("start " + appSecret + " " + string.Join(",", services.Select(service => service.Name)));
            }
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            lock (SyncRoot)
            {
                _enabled = enabled;
                Append("enabled " + (enabled ? "true" : "false"));
            }

            return Task.CompletedTask;
        }

        public static void SetUserId(string userId)
        {
            lock (SyncRoot)
            {
                Append("user " + userId);
            }
        }

        /// <summary>
        /// Records the line when the service is started and App Center is enabled.
        /// </summary>
        internal static void Record(Type service, string line)
        {
            lock (SyncRoot)
            {
                if (_enabled && StartedServices.Contains(service))
                {
                    Append(line);
                }
            }
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(",", properties.Select(pair => pair.Key + "=" + pair.Value)) + "}";
        }

        private static void Append(string line)
        {
            var folder = PhoneStandIn.Device.Options?.DataFolder
                ?? throw new InvalidOperationException("The phone is not booted: no data folder for appcenter.log");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "appcenter.log"), line.Replace('\r', ' ').Replace('\n', ' ') + Environment.NewLine);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Record(typeof(Analytics), "event " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            AppCenter.Record(typeof(Crashes), "error " + exception.GetType().FullName + ": " + exception.Message + AppCenter.Format(properties));
        }
    }

    public class ErrorAttachmentLog
    {
    }
}
