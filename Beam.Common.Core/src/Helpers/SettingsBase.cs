/*
 * Provides typed access to the cross-platform settings store through CrossSettings.Current. It
 * raises PropertyChanged with the key as the property name whenever a value is written, so
 * bindings named after keys refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Refractored.Xam.Settings;

namespace Beam.Common.Core.Helpers
{
    public class SettingsBase : ISettingsBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool AddOrUpdateValue<T> (string key, T value)
        {
            var result = CrossSettings.Current.AddOrUpdateValue (key, value);
            // Raised regardless of the store's result, which is only passed back to the caller.
            OnPropertyChanged (key);

            return result;
        }

        public T GetValueOrDefault<T> (string key, T defaultValue = default (T))
        {
            return CrossSettings.Current.GetValueOrDefault (key, defaultValue);
        }

        public void Remove (string key)
        {
            // Removing a key raises no PropertyChanged, unlike writing one.
            CrossSettings.Current.Remove (key);
        }

        protected virtual void OnPropertyChanged ([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }
    }
}
