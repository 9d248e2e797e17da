using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Avalon.Common.Analytics;
using Avalon.Common.Utilities;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Avalon.DualWeather.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EventAggregatorExtensionsDeliverOnTheUiThreadUntilUnsubscribed()
        {
            var aggregator = new EventAggregator();
            var received = new TaskCompletionSource<string>();
            var filtered = new TaskCompletionSource<string>();
            // The handler records whether it ran on the dispatcher's thread, so the first check
            // proves a default subscription delivers on the UI thread.
            Action<string> handler = m => received.TrySetResult(Deployment.Current.Dispatcher.CheckAccess() ? m : "off the UI thread");
            aggregator.Subscribe(handler);
            // This subscription runs on the publisher's thread and holds its delegate strongly.
            // Its filter lets only messages starting with "second" through, so "first" never
            // reaches it.
            aggregator.Subscribe<string>(m => filtered.TrySetResult(m), ThreadOption.PublisherThread, true, m => m.StartsWith("second"));

            aggregator.Publish("first");
            Assert.True(received.Task.Wait(5000));
            Assert.Equal("first", received.Task.Result);

            // A new source makes sure a late delivery of "first" cannot count as a delivery of
            // "second".
            received = new TaskCompletionSource<string>();
            aggregator.Unsubscribe(handler);
            aggregator.Publish("second");
            Assert.True(filtered.Task.Wait(5000));
            Assert.Equal("second", filtered.Task.Result);
            // Within 200 ms after unsubscribing, the removed handler receives nothing.
            Assert.False(received.Task.Wait(200));
            // Keeps the delegate reachable until after the check, so a missed delivery cannot come
            // from it being collected.
            GC.KeepAlive(handler);
        }

        [Fact]
        public void AnalyticsMonitorTagsFeaturesAndExceptionsByItsRules()
        {
            var text = Analytics.Uploaded(monitor =>
            {
                // A dotted feature name is expected to record "Search" with Type "Voice". The
                // two-argument form records it with Value "Voice".
                monitor.TrackFeature("Search.Voice.Extra");
                monitor.TrackFeature("Search", "Voice");
                monitor.TrackFeature("Refresh");
                // An exception chain yields the description and at most three messages: outer,
                // inner and deepest, with "dropped" left out.
                monitor.TrackException(new Exception("outer", new Exception("inner", new Exception("deepest", new Exception("dropped")))), "Saving");
                monitor.TrackException(new Exception("plain"));
            });

            Assert.Contains("] Search {Type = Voice}", text);
            Assert.Contains("] Search {Value = Voice}", text);
            Assert.Contains("] Refresh" + Environment.NewLine, text);
            Assert.Contains("] Crash {Description = Saving, Message = outer, InterException Message = inner, InterInterException Message = deepest}", text);
            Assert.Contains("] Crash {Message = plain}", text);
            Assert.DoesNotContain("dropped", text);

            // A disposed monitor's upload timer must not tick again (10 s on) and find no session.
            var disposed = new AnalyticsMonitor(new AnalyticsMonitorSettings("key"));
            disposed.Start();
            disposed.Dispose();
            // The wait runs just past the timer's ten-second period; no assertion follows it.
            Thread.Sleep(10500);
        }

        [Fact]
        public void EmailBodyHoldsTheMessageAndUpToTwoInnerExceptions()
        {
            Exception thrown;
            try { throw new InvalidOperationException("outer", new Exception("inner", new Exception("deepest", new Exception("dropped")))); }
            catch (Exception ex) { thrown = ex; }

            // The body starts with a fixed header, then the description and the outer message,
            // then up to two inner messages; the fourth level is left out.
            var body = Helpers.CreateEmailBodyFromException("Navigation Issue", thrown);
            var nl = Environment.NewLine;
            Assert.StartsWith("Here's what we know:" + nl + "Navigation Issue" + nl + "outer" + nl, body);
            Assert.Contains(nl + nl + "inner" + nl, body);
            Assert.Contains("deepest", body);
            Assert.DoesNotContain("dropped", body);
            // With no description and no exception, only the header line remains.
            Assert.Equal("Here's what we know:" + nl, Helpers.CreateEmailBodyFromException(null, null));
        }
    }
}
