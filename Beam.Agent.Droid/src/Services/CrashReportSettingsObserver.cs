/*
 * Keeps the App Center SDK's enabled state matched to the agent's send-crash-reports setting. Only
 * later changes to that one property are applied; the value current at construction is not.
 */
using System.ComponentModel;
using Microsoft.AppCenter;

namespace Beam.Agent.Droid.Services
{
    public class CrashReportSettingsObserver
    {
        private readonly AgentSettings _settings;

        public CrashReportSettingsObserver(AgentSettings settings)
        {
            _settings = settings;
            _settings.PropertyChanged += OnSettingsChanged;
        }

        private async void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AgentSettings.SendCrashReportsKey)
            {
                await AppCenter.SetEnabledAsync(_settings.SendCrashReports);
            }
        }
    }
}
