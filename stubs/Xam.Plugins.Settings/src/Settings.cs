// Stand-in for Xam.Plugins.Settings (Refractored.Xam.Settings): CrossSettings and ISettings. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        bool AddOrUpdateValue<T>(string key, T value);

        void Remove(string key);
    }
}

namespace Refractored.Xam.Settings
{
    public static class CrossSettings
    {
        private static readonly object SyncRoot = new object();
        private static string _folder;
        private static FileSettings _current;

        /// <summary>
        /// Stand-in only: the app-data folder the settings file lives in. Defaults to the PHONE_DATA
        /// environment variable, else "phone-data" under the working directory.
        /// </summary>
        public static string Folder
        {
            get
            {
                return _folder ?? Environment.GetEnvironmentVariable("PHONE_DATA")
                    ?? Path.Combine(Directory.GetCurrentDirectory(), "phone-data");
            }
            set
            {
                lock (SyncRoot)
                {
                    _folder = value;
                    _current = null;
                }
            }
        }

        public static ISettings Current
        {
            get
            {
                lock (SyncRoot)
                {
                    return _current ?? (_current = new FileSettings(Path.Combine(Folder, "settings.txt")));
                }
            }
        }
    }

    /// <summary>
    /// Key/value store kept in one text file, one "key=value" line per entry (both URI-escaped),
    /// rewritten on every change so a later start reads what an earlier one stored.
    /// </summary>
    internal sealed class FileSettings : ISettings
    {
        private readonly object _syncRoot = new object();
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public FileSettings(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path).Where(l => l.Length > 0))
                {
                    var pair = line.Split('=');
                    _values[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
                }
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (_syncRoot)
            {
                if (!_values.TryGetValue(key, out var text))
                {
                    return defaultValue;
                }

                return (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Stores values of IConvertible types (bool, int, long, string, ...); a null value removes the key.
        /// </summary>
        public bool AddOrUpdateValue<T>(string key, T value)
        {
            if (value != null && !(value is IConvertible))
            {
                throw new NotSupportedException("ISettings.AddOrUpdateValue for " + typeof(T).FullName);
            }

            lock (_syncRoot)
            {
                var text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                _values.TryGetValue(key, out var old);
                if (text == null)
                {
                    _values.Remove(key);
                }
                else
                {
                    _values[key] = text;
                }

                Save();
                return old != text;
            }
        }

        public void Remove(string key)
        {
            lock (_syncRoot)
            {
                if (_values.Remove(key))
                {
                    Save();
                }
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var temp = _path + ".tmp";
            File.WriteAllLines(temp, _values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            if (File.Exists(_path))
            {
                File.Replace(temp, _path, null);
            }
            else
            {
                File.Move(temp, _path);
            }
        }
    }
}
