// Part of the Mono.Android stand-in: the app's resources (not an Android API). Ids come from the Resource classes by
// name; strings and files from the Resources folders (the app's first, then the libraries').
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Content.Res;

namespace PhoneStandIn
{
    internal static class ResourceTable
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, KeyValuePair<string, string>> Names = new Dictionary<int, KeyValuePair<string, string>>();
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        private static readonly Dictionary<string, KeyValuePair<string, string>[]> Links = new Dictionary<string, KeyValuePair<string, string>[]>();
        private static string[] _directories = new string[0];

        public static void Load(string[] directories, Type[] resourceClasses)
        {
            _directories = directories ?? new string[0];
            foreach (var nested in (resourceClasses ?? new Type[0]).SelectMany(c => c.GetNestedTypes()))
            {
                var type = nested.Name == "Attribute" ? "attr" : nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    if (Ids.TryAdd(type + "/" + field.Name, id))
                    {
                        Names.TryAdd(id, new KeyValuePair<string, string>(type, field.Name));
                    }
                }
            }

            foreach (var file in _directories.Select(d => Path.Combine(d, "values")).Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.xml")))
            {
                foreach (var element in XDocument.Load(file).Root.Elements("string"))
                {
                    Strings.TryAdd((string)element.Attribute("name"), Unescape(string.Concat(element.Nodes().Select(InnerText))));
                    Links.TryAdd((string)element.Attribute("name"), element.Descendants("a")
                        .Select(a => new KeyValuePair<string, string>(Unescape(InnerText(a)), (string)a.Attribute("href"))).ToArray());
                }
            }
        }

        /// <summary>The id of type/name (names as in the Resource classes: '.' written as '_'), or 0.</summary>
        public static int GetId(string type, string name)
        {
            return Ids.TryGetValue(type + "/" + name?.Replace('.', '_'), out var id) ? id : 0;
        }

        public static string NameOf(int id)
        {
            return Names.TryGetValue(id, out var name) ? name.Value : null;
        }

        public static string GetString(int id)
        {
            if (Names.TryGetValue(id, out var name) && name.Key == "string" && Strings.TryGetValue(name.Value, out var text))
            {
                return text;
            }

            throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        /// <summary>Resolves a layout attribute value: "@string/x" to the string, a literal to its text.</summary>
        public static string ResolveValue(string value)
        {
            if (value.StartsWith("@string/", StringComparison.Ordinal))
            {
                var name = value.Substring("@string/".Length);
                return Strings.TryGetValue(name, out var text) ? text : throw new Resources.NotFoundException("String resource " + name);
            }

            return value.StartsWith("@", StringComparison.Ordinal) ? value : Unescape(value);
        }

        /// <summary>The links (text, URL) that the &lt;a href&gt; tags of a "@string/x" layout value keep; none for other values.</summary>
        public static KeyValuePair<string, string>[] LinksOf(string value)
        {
            return value.StartsWith("@string/", StringComparison.Ordinal) && Links.TryGetValue(value.Substring("@string/".Length), out var links)
                ? links : new KeyValuePair<string, string>[0];
        }

        /// <summary>The file of a layout, drawable, mipmap, animator, xml or raw resource (any qualifier folder).</summary>
        public static string GetFile(int id)
        {
            if (Names.TryGetValue(id, out var name))
            {
                foreach (var directory in _directories.Where(Directory.Exists))
                {
                    var file = Directory.GetDirectories(directory)
                        .Where(d => Path.GetFileName(d) == name.Key || Path.GetFileName(d).StartsWith(name.Key + "-", StringComparison.Ordinal))
                        .SelectMany(Directory.GetFiles)
                        .FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name.Value, StringComparison.OrdinalIgnoreCase));
                    if (file != null)
                    {
                        return file;
                    }
                }
            }

            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>The value of the element's attribute by local name (any namespace), or null.</summary>
        public static string Attribute(XElement element, string localName)
        {
            return element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;
        }

        private static string InnerText(XNode node)
        {
            return node is XText text ? text.Value : node is XElement element ? string.Concat(element.Nodes().Select(InnerText)) : string.Empty;
        }

        /// <summary>Android string rules: backslash escapes, double quotes keep whitespace, other whitespace runs collapse.</summary>
        private static string Unescape(string raw)
        {
            var result = new StringBuilder();
            var quoted = false;
            var lastWasSpace = false;
            for (var i = 0; i < raw.Length; i++)
            {
                var c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    var next = raw[++i];
                    if (next == 'u' && i + 4 < raw.Length)
                    {
                        result.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                        i += 4;
                    }
                    else
                    {
                        result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                    }

                    lastWasSpace = false;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (!lastWasSpace)
                    {
                        result.Append(' ');
                    }

                    lastWasSpace = true;
                }
                else
                {
                    result.Append(c);
                    lastWasSpace = false;
                }
            }

            return result.ToString().Trim(' ');
        }
    }

    /// <summary>Runtime permissions: dangerous ones the app declares are denied until the user allows them.</summary>
    internal static class Permissions
    {
        private static readonly HashSet<string> Dangerous = new HashSet<string>(new[]
        {
            "READ_SMS", "SEND_SMS", "RECEIVE_SMS", "RECEIVE_MMS", "RECEIVE_WAP_PUSH", "READ_CELL_BROADCASTS",
            "READ_CONTACTS", "WRITE_CONTACTS", "GET_ACCOUNTS", "READ_CALENDAR", "WRITE_CALENDAR",
            "READ_PHONE_STATE", "READ_PHONE_NUMBERS", "CALL_PHONE", "ANSWER_PHONE_CALLS", "READ_CALL_LOG", "WRITE_CALL_LOG",
            "ADD_VOICEMAIL", "USE_SIP", "PROCESS_OUTGOING_CALLS", "ACCEPT_HANDOVER",
            "READ_EXTERNAL_STORAGE", "WRITE_EXTERNAL_STORAGE", "READ_MEDIA_IMAGES", "READ_MEDIA_VIDEO", "READ_MEDIA_AUDIO",
            "ACCESS_FINE_LOCATION", "ACCESS_COARSE_LOCATION", "ACCESS_BACKGROUND_LOCATION", "ACCESS_MEDIA_LOCATION",
            "CAMERA", "RECORD_AUDIO", "BODY_SENSORS", "ACTIVITY_RECOGNITION", "POST_NOTIFICATIONS",
            "BLUETOOTH_SCAN", "BLUETOOTH_CONNECT", "BLUETOOTH_ADVERTISE", "NEARBY_WIFI_DEVICES", "UWB_RANGING",
        }.Select(p => "android.permission." + p));

        private static readonly HashSet<string> Granted = new HashSet<string>();

        private static string FilePath => Path.Combine(Device.Options.DataFolder, "permissions.txt");

        public static IEnumerable<string> Runtime => Device.Manifest.RequestedPermissions.Where(Dangerous.Contains);

        public static void Load()
        {
            if (File.Exists(FilePath))
            {
                Granted.UnionWith(File.ReadAllLines(FilePath).Where(l => l.Length > 0));
            }
        }

        public static bool IsGranted(string permission)
        {
            lock (Granted)
            {
                return Device.Manifest.RequestedPermissions.Contains(permission) && (!Dangerous.Contains(permission) || Granted.Contains(permission));
            }
        }

        /// <summary>A runtime permission the app declares: the user can be asked for it.</summary>
        public static bool CanAsk(string permission)
        {
            return Dangerous.Contains(permission) && Device.Manifest.RequestedPermissions.Contains(permission);
        }

        public static void Grant(IEnumerable<string> permissions)
        {
            lock (Granted)
            {
                Granted.UnionWith(permissions);
                File.WriteAllLines(FilePath, Granted.OrderBy(p => p));
            }
        }
    }
}
