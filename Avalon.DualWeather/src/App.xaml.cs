/*
 * Ties the phone application's lifetime to shared services. The constructor loads the XAML
 * resources, passes the event aggregator to WeatherCache and subscribes to
 * SomethingBadHappenedEvent. Most properties here simply read from the ViewModelLocator held in
 * application resources. When the analytics setting is on, the PhoneApplicationService handlers
 * start the session stopwatch and Monitor on launch or activation, and stop them and log the
 * session length on deactivation or closing. Deactivation and closing also write saved locations
 * to isolated storage.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Avalon.Common;
using Avalon.Common.Analytics;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Practices.Prism.Events;
using Coding4Fun.Phone.Controls;
using ExtensionMethods = Avalon.Common.Utilities.ExtensionMethods;
using Avalon.DualWeather.Model;
using Ninject;

namespace Avalon.DualWeather
{
    public partial class App : ApplicationBase
    {
        public App()
        {
            // This must run first, because it loads App.xaml, whose resources hold the
            // ViewModelLocator that EventAggregator and Settings read below.
            InitializeComponent();

            WeatherCache.EventAggregator = EventAggregator;

            // The stopwatch is created even with analytics off, so later readers need no null
            // check. It is never reset, so Elapsed adds up across activations. Calling Start on a
            // running Stopwatch does nothing, so the Launching handler starting it again does not
            // count twice.
            Stopwatch = new Stopwatch();
            if (Settings.UseAnalyticsServiceSetting)
            {
                Stopwatch.Start();
                Monitor.Start();
            }
            EventAggregator.Subscribe<Infrastructure.Events.SomethingBadHappenedEvent>(SomethingBadHappened);

            GlobalLoading.Instance.Initialize(RootFrame, "Location");
        }

        public static App CurrentApp
        {
            get { return (App)Application.Current; }
        }

        public override string AnalyticsProductKey
        {
            get { return Constants.AnalyticsProductKey; }
        }

        public override string AnalyticsProductKeyForDevelopment
        {
            get { return Constants.AnalyticsProductKeyForDevelopment; }
        }

        public override bool EnableCacheVisualization { get { return false; } }

        public override bool EnableFrameRateCounter { get { return false; } }

        public override bool EnableRedrawRegions { get { return false; } }

        /// <summary>
        /// The kernel binds this as a singleton, so every caller shares one aggregator.
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get { return ViewModelLocator.EventAggregator; }
        }

        public Settings Settings
        {
            get { return ViewModelLocator.Settings; }
        }

        public Stopwatch Stopwatch { get; set; }

        /// <summary>
        /// This write-only switch stores the choice and starts or stops Monitor at once; the
        /// stopwatch is left to the lifecycle handlers.
        /// </summary>
        public bool UseAnalyticsService
        {
            set
            {
                Settings.UseAnalyticsServiceSetting = value;

                if (value) CurrentApp.Monitor.Start();
                else CurrentApp.Monitor.Stop();
            }
        }

        public ViewModelLocator ViewModelLocator
        {
            get { return (ViewModelLocator)Current.Resources["ViewModelLocator"]; }
        }

        public static void ShowMessagePrompt(string title, string message)
        {
            var messagePrompt = new MessagePrompt { Title = title, Message = message };
            messagePrompt.Show();
        }

        /// <summary>
        /// The exception is tracked before the user answers, so it is logged either way. Only an Ok
        /// result opens an email draft filled with the body built from the message and exception.
        /// </summary>
        public void SomethingBadHappened(SomethingBadHappenedEvent obj)
        {
            var body = Helpers.CreateEmailBodyFromException(obj.ErrorMessage, obj.Exception);
            var messagePrompt = new MessagePrompt {Title = "Uh oh...", Message = "Oh man. Something bad happened. Want to send us an error log so that we can fix this?", IsCancelVisible = true};
            CurrentApp.Monitor.TrackException(obj.Exception, obj.ErrorMessage);
            messagePrompt.Completed += (s, e) =>
            {
                if (e.PopUpResult == PopUpResult.Ok)
                {
                    var email = new EmailComposeTask
                    {
                        Subject = "Dual Weather: Something Bad Happened!",
                        To = "errors@example.com",
                        Body = body
                    };
                    email.Show();
                }
            };
            messagePrompt.Show();
        }

        private void PhoneApplicationService_Activated(object sender, ActivatedEventArgs e)
        {
            if (Settings.UseAnalyticsServiceSetting)
            {
                Stopwatch.Start();
                Monitor.Start();
            }
        }

        private void PhoneApplicationService_Closing(object sender, ClosingEventArgs e)
        {
            if (Settings.UseAnalyticsServiceSetting)
            {
                Stopwatch.Stop();
                Monitor.Stop();
                // Elapsed.ToString() gives TimeSpan text, for example 00:12:30.5000000 for twelve
                // and a half minutes, not a number of minutes.
                Monitor.TrackEvent("Session Length", "Total Minutes", Stopwatch.Elapsed.ToString());
            }
            
            // This runs whether or not analytics is on.
            ViewModelLocator.LocationService.PersistLocationsToIsolatedStorage();
        }

        private void PhoneApplicationService_Deactivated(object sender, DeactivatedEventArgs e)
        {
            if (Settings.UseAnalyticsServiceSetting)
            {
                Stopwatch.Stop();
                Monitor.Stop();
                Monitor.TrackEvent("Session Length", "Total Minutes", Stopwatch.Elapsed.ToString());
            }

            ViewModelLocator.LocationService.PersistLocationsToIsolatedStorage();
        }

        private void PhoneApplicationService_Launching(object sender, LaunchingEventArgs e)
        {
            if (Settings.UseAnalyticsServiceSetting)
            {
                Stopwatch.Start();
                Monitor.Start();
            }
        }
    }
}
