/*
 * Provides a base for Windows Phone background agents that reports each run and any unhandled
 * exception to an analytics monitor. The constructor attaches the exception handler through the
 * dispatcher, guarded by a static flag. OnInvoke stores the task's expiration time and logs the
 * last exit reason. Done uses that time to decide on a forced sync before ending the run.
 * Subclasses supply the product key, and the monitor is built on first use.
 */
using System;
using Avalon.Common.Analytics;
using Avalon.Common.Utilities;
using Microsoft.Phone.Scheduler;
namespace Avalon.Common {

    public abstract class ScheduledTaskAgentBase : ScheduledTaskAgent {

        public abstract string AnalyticsProductKey { get; }
        public abstract string AnalyticsProductKeyForDevelopment { get; }

		protected ScheduledTaskAgentBase() {
            if (!_classInitialized) {
                _classInitialized = true;
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => {
                    System.Windows.Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        public IAnalyticsMonitor Monitor {
            get {
                // Built lazily, so the product key and version are read only when something is
                // first tracked.
                if (_monitor == null) {
                    _monitor = new AnalyticsMonitor(new AnalyticsMonitorSettings(AnalyticsProductKey) {
                        Version = new Version(Helpers.GetAppAttribute("Version"))
                    });
                }
                return _monitor;
            }
        }

		protected void Done() {
			if (this._expirationTime.HasValue) {
				// Example: expiring at 12:00:03 while now is 12:00:00 gives 12:00:03 < 12:00:05,
				// so pending data is synced first.
				if (this._expirationTime.Value < DateTime.Now.AddSeconds(5.0)) {
					this.Monitor.ForceSync();
				}
			}
			base.NotifyComplete();
		}

        protected override void OnInvoke(ScheduledTask task) {
            // Overrides must call this base method, or the expiration stays null and Done never
            // forces a sync.
            _expirationTime = task.ExpirationTime;
            Monitor.TrackEvent("Agent Run", "Last Exit Reason", task.LastExitReason.ToString());
        }

        void ScheduledAgent_UnhandledException(object sender, System.Windows.ApplicationUnhandledExceptionEventArgs e) {
            // Pauses only under a debugger; the exception is tracked either way.
            if (System.Diagnostics.Debugger.IsAttached) {
                System.Diagnostics.Debugger.Break();
            }

            Monitor.TrackException(e.ExceptionObject, "Scheduled Task Agent");
        }

		#region Fields (3)

		DateTime? _expirationTime;

		static volatile bool _classInitialized;
		private IAnalyticsMonitor _monitor;

		#endregion Fields
	}
}
