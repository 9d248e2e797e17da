/*
 * Tests WeatherService through the shared EventAggregator it is built with. Failures arrive as
 * published events and are collected in a blocking queue, while successful lookups arrive through
 * the callback passed to GetWeather. The constructor resets storage and the static cache before
 * each test, so no answer is carried over from an earlier run. Requests are raised on the
 * dispatcher, and each wait gives up after ten seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.Model;
using Avalon.DualWeather.Model.Services;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Practices.Prism.Events;
using RestSharp;
using Xunit;

namespace Avalon.DualWeather.Tests
{
    public class WeatherServiceTests
    {
        private readonly EventAggregator _aggregator = new EventAggregator();
        private readonly BlockingCollection<object> _published = new BlockingCollection<object>();
        private readonly WeatherService _service;

        public WeatherServiceTests()
        {
            // Wiping storage and replacing the static cache list keeps a result cached by an
            // earlier test from answering this one.
            Storage.Wipe();
            WeatherCache.AllCaches = null;
            // WeatherCache holds its aggregator statically, so it must be pointed at this
            // instance's aggregator or its events would go to a previous test's.
            WeatherCache.EventAggregator = _aggregator;
            // Passing true makes Prism keep a strong reference to the method-group delegate, so
            // the subscription is not lost to garbage collection.
            _aggregator.Subscribe<LocationNotFoundEvent>(_published.Add, true);
            _aggregator.Subscribe<NetworkNotFoundEvent>(_published.Add, true);
            _aggregator.Subscribe<SomethingBadHappenedEvent>(_published.Add, true);
            _service = new WeatherService(_aggregator, new RestClient());
        }

        // The app asks on the UI thread, where the responses are handled too.
        private void Ask(string place, Action<WeatherReadyEvent> callback) => Deployment.Current.Dispatcher.BeginInvoke(() => _service.GetWeather(place, callback));

        private T Next<T>()
        {
            // Events are taken in the order they were published. If none arrives within ten
            // seconds, the test fails instead of hanging.
            Assert.True(_published.TryTake(out var item, 10000), "nothing was published");
            return Assert.IsType<T>(item);
        }

        [Fact]
        public void KnownPlaceGivesTodayAndLabelledDaysThenComesFromTheCache()
        {
            var answers = new BlockingCollection<WeatherReadyEvent>();
            using (new Feed())
            {
                Ask("london", answers.Add);
                Assert.True(answers.TryTake(out var ready, 10000));
                Assert.Equal("London, United Kingdom", ready.Location.DisplayName);
                Assert.Equal("london", ready.Location.Name);
                var current = Assert.IsType<CurrentWeatherDto>(ready.Forecasts[0]);
                // Integer multiply, then a double division, then rounding. For example, 21 gives
                // 189 / 5.0 + 32 = 69.8, which rounds to 70.
                Assert.Equal(((int)Math.Round(int.Parse(current.CurrentTempCelsius) * 9 / 5.0 + 32)).ToString(), current.CurrentTempFarenheit);
                Assert.False(string.IsNullOrEmpty(current.Condition) || current.Condition.EndsWith(" "));
                // Entry 0 is the current weather, and every later entry must be a ForecastDto, or
                // Cast throws.
                var days = ready.Forecasts.Skip(1).Cast<ForecastDto>().Select(f => f.Day).ToArray();
                Assert.Equal(new[] { "Tomorrow", DateTime.Now.AddDays(2).DayOfWeek.ToString(), DateTime.Now.AddDays(3).DayOfWeek.ToString() }, days);
            }

            WeatherReadyEvent cached = null;
            // This call runs outside the Feed scope and is not dispatched. The callback is
            // expected to run before GetWeather returns, which shows the answer came from the
            // cache.
            _service.GetWeather("london", e => cached = e);
            Assert.Equal("London, United Kingdom", cached.Location.DisplayName);
            // The four entries are the current weather plus three days.
            Assert.Equal(4, cached.Forecasts.Count);
        }

        [Fact]
        public void UnknownPlaceIsReportedEachTimeItIsAsked()
        {
            using (new Feed())
            {
                Ask("atlantis", e => { });
                Assert.Equal("atlantis", Next<LocationNotFoundEvent>().SearchTerm);
                // A repeated unknown place must publish again rather than be suppressed.
                Ask("atlantis", e => { });
                Assert.Equal("atlantis is not recognized as a city or valid zip code. Sorry.", Next<LocationNotFoundEvent>().ErrorMessage);
            }
        }

        [Fact]
        public void NoNetworkIsReportedEachTimeItIsAsked()
        {
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.None;
            try
            {
                Ask("paris", e => { });
                Assert.Equal("paris", Next<NetworkNotFoundEvent>().SearchTerm);
                Ask("paris", e => { });
                Assert.Equal("paris", Next<NetworkNotFoundEvent>().SearchTerm);
            }
            finally
            {
                // Restoring a network type keeps later tests from seeing no network.
                NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            }
        }

        [Fact]
        public void FeedThatRefusesConnectionsIsReportedAndTracked()
        {
            // No Feed is created here, so requests sent to this loopback port fail.
            Constants.WeatherServiceUrl = $"http://127.0.0.1:{Feed.FreePort()}/feed/weather.ashx";
            Ask("cairo", e => { });
            var bad = Next<SomethingBadHappenedEvent>();
            Assert.False(string.IsNullOrEmpty(bad.ErrorMessage));

            // The error message must appear in the text that Analytics records when the exception
            // is tracked.
            Assert.Contains("] Crash {Description = " + bad.ErrorMessage, Analytics.Uploaded(monitor => monitor.TrackException(bad.Exception, bad.ErrorMessage)));
        }
    }
}
