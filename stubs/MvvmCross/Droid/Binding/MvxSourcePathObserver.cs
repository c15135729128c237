// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding): source steps for dotted property paths that follow INotifyPropertyChanged. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.Binding.Bindings.Source
{
    /// <summary>
    /// Reads and writes "A.B.C" from a root object and reports a change at any level (re-subscribing
    /// below a level whose object changed). An empty path or "." is the root itself.
    /// </summary>
    internal sealed class MvxSourcePathObserver : IDisposable
    {
        private readonly object _syncRoot = new object();
        private readonly object _root;
        private readonly string[] _parts;
        private readonly Action _changed;
        private readonly List<KeyValuePair<INotifyPropertyChanged, int>> _subscriptions = new List<KeyValuePair<INotifyPropertyChanged, int>>();
        private bool _disposed;

        internal MvxSourcePathObserver(object root, string path, Action changed)
        {
            _root = root;
            _parts = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.').Select(part => part.Trim()).ToArray();
            _changed = changed;
            Subscribe();
        }

        /// <summary>
        /// False when a step on the way is null or missing.
        /// </summary>
        internal bool TryGetValue(out object value)
        {
            value = _root;
            foreach (var part in _parts)
            {
                var property = value == null ? null : FindProperty(value, part);
                if (property == null)
                {
                    value = null;
                    return false;
                }

                value = property.GetValue(value);
            }

            return true;
        }

        internal void SetValue(object value)
        {
            if (_parts.Length == 0)
            {
                return;
            }

            var owner = _root;
            foreach (var part in _parts.Take(_parts.Length - 1))
            {
                owner = owner == null ? null : FindProperty(owner, part)?.GetValue(owner);
            }

            var property = owner == null ? null : FindProperty(owner, _parts[_parts.Length - 1]);
            if (property == null || !property.CanWrite)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Cannot write back to {0}", string.Join(".", _parts));
                return;
            }

            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.CurrentCulture);
            }

            property.SetValue(owner, value);
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _disposed = true;
                Unsubscribe();
            }
        }

        private void Subscribe()
        {
            lock (_syncRoot)
            {
                Unsubscribe();
                if (_disposed)
                {
                    return;
                }

                var current = _root;
                for (var level = 0; level < _parts.Length && current != null; level++)
                {
                    if (current is INotifyPropertyChanged notifying)
                    {
                        notifying.PropertyChanged += OnPropertyChanged;
                        _subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, int>(notifying, level));
                    }

                    var property = FindProperty(current, _parts[level]);
                    if (property == null)
                    {
                        MvxBindingTrace.Trace(MvxTraceLevel.Error, "Property {0} not found on {1}", _parts[level], current.GetType().Name);
                        return;
                    }

                    current = level + 1 < _parts.Length ? property.GetValue(current) : null;
                }
            }
        }

        private void Unsubscribe()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Key.PropertyChanged -= OnPropertyChanged;
            }

            _subscriptions.Clear();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool relevant;
            lock (_syncRoot)
            {
                relevant = _subscriptions.Any(subscription => ReferenceEquals(subscription.Key, sender)
                    && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _parts[subscription.Value]));
            }

            if (!relevant)
            {
                return;
            }

            Subscribe();
            _changed();
        }

        private static PropertyInfo FindProperty(object owner, string name)
        {
            return owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.Name == name && property.GetIndexParameters().Length == 0)
                .OrderBy(property => Depth(property.DeclaringType))
                .LastOrDefault();
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }

            return depth;
        }
    }
}
