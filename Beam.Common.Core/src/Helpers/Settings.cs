/*
 * Exposes one string setting, stored under a fixed key in the cross-platform settings store, which
 * reads back as an empty string when it is absent.
 */
using Refractored.Xam.Settings;

namespace Beam.Common.Core.Helpers
{
	public static class Settings
	{
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

		public static string GeneralSettings
		{
			get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
			set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
		}

		static Refractored.Xam.Settings.Abstractions.ISettings AppSettings
		{
			get { return CrossSettings.Current; }
		}
	}
}
