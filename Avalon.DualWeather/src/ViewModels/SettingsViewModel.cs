/*
 * Gives the settings page the analytics opt-in and its privacy text, reading and writing the
 * Settings singleton it shares with App.
 */
using System;
using System.Windows;
using Avalon.Common.ViewModels;
using Avalon.DualWeather.Infrastructure;
using Microsoft.Phone.Shell;

namespace Avalon.DualWeather.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly Settings _settings;

        public SettingsViewModel(Settings settings)
        {
            _settings = settings;
        }


        public string PrivacyStatement
        {
            get
            {
                // Environment.NewLine puts the two sentences on separate lines.
                return string.Format("{0}{1}{2}", "With your permission, Dual Weather retrieves some anonymous usage data so that we can improve the application. We do not send your location or any identifiable information.", Environment.NewLine, "Don't worry, we are NOT watching you.");
            }
            
        }

        public bool UseAnalyticsService
        {
            get { return _settings.UseAnalyticsServiceSetting; }
            // Writes straight to Settings and raises the change even when the value is the same.
            // Unlike App.UseAnalyticsService, it does not start or stop Monitor.
            set
            {
                _settings.UseAnalyticsServiceSetting = value;
                RaisePropertyChanged(() => UseAnalyticsService);
            }
        }
    }
}
