/*
 * Serves as the abstract base of a phone application. Its constructor makes a new
 * PhoneApplicationFrame the root visual and sends every unhandled exception to an analytics
 * monitor. That monitor is built on first use from the subclass's AnalyticsProductKey and the
 * app's Version attribute.
 */
using System;
using System.Windows;
using Avalon.Common.Analytics;
using Avalon.Common.Utilities;
using Microsoft.Phone.Controls;

namespace Avalon.Common {

    /// <summary>
    /// The application's root: creates the root frame and tracks unhandled exceptions through
    /// Monitor, as ScheduledTaskAgentBase does for the agent.
    /// </summary>
    public abstract class ApplicationBase : Application {

        public abstract string AnalyticsProductKey { get; }
        public abstract string AnalyticsProductKeyForDevelopment { get; }
        public abstract bool EnableCacheVisualization { get; }
        public abstract bool EnableFrameRateCounter { get; }
        public abstract bool EnableRedrawRegions { get; }

        protected ApplicationBase() {
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
            UnhandledException += Application_UnhandledException;
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public IAnalyticsMonitor Monitor {
            get {
                if (_monitor == null) {
                    // The monitor is created on first read, not in the constructor, so the
                    // abstract AnalyticsProductKey is first read after the subclass is
                    // constructed. The Version constructor parses the attribute's text.
                    _monitor = new AnalyticsMonitor(new AnalyticsMonitorSettings(AnalyticsProductKey) {
                        Version = new Version(Helpers.GetAppAttribute("Version"))
                    });
                }
                return _monitor;
            }
        }

        void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            if (System.Diagnostics.Debugger.IsAttached) {
                // With a debugger attached, execution stops here before the exception is tracked.
                System.Diagnostics.Debugger.Break();
            }

            Monitor.TrackException(e.ExceptionObject, "Application");
        }

        private IAnalyticsMonitor _monitor;
    }
}
