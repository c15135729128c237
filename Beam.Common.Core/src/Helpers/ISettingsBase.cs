/*
 * A key-value settings store with typed add-or-update, lookup with a fallback default, removal,
 * and property-change notification.
 */
using System.ComponentModel;

namespace Beam.Common.Core.Helpers
{
    public interface ISettingsBase: INotifyPropertyChanged
    {
        bool AddOrUpdateValue<T>(string key, T value);

        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        void Remove(string key);
    }
}
