/*
 * Runs actions on the UI dispatcher: at once when the caller is already on the UI thread or in the
 * designer, otherwise queued with BeginInvoke. RunDelayedOnUIThread builds on this with a one-shot
 * DispatcherTimer, so the action runs on a later dispatcher tick rather than inline.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

#endregion

namespace Avalon.Common.Utilities
{
    public static class DispatcherHelper
    {
        public static void InvokeOnUiThread(Action action)
        {
            if (DesignerProperties.IsInDesignTool || Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(action);
        }

        public static void RunDelayedOnUIThread(Action action)
        {
            RunDelayedOnUIThread(action, null);
        }

        public static void RunDelayedOnUIThread(Action action, TimeSpan? timeSpan)
        {
            InvokeOnUiThread(() =>
            {
                var timer = new DispatcherTimer
                {
                    Interval = timeSpan != null ? timeSpan.Value : TimeSpan.FromMilliseconds(1)
                };

                timer.Tick += (sender, args) =>
                {
                    // Stopping before the action makes the timer fire only once, even if the
                    // action throws.
                    timer.Stop();
                    action();
                };
                timer.Start();
            });
        }
    }
}
