/*
 * Tests the app's storage without the phone. WeatherCache keeps a static in-memory copy,
 * AllCaches, of what it writes to isolated storage. Setting AllCaches to null forces the next call
 * to read the stored copy, which is how the round trips are checked. Settings loads saved
 * locations from a file, taking them once from Cache if they are held there. LocationService
 * saves, renames and removes locations through a Settings and persists them on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Model;
using Avalon.DualWeather.Model.Services;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Avalon.DualWeather.Tests
{
    public class StorageTests
    {
        private static LocationDto Place(string name, string displayName) => new LocationDto { Name = name, DisplayName = displayName };

        [Fact]
        public void WeatherCacheIsReadBackFromItsFileAndValidForAnHour()
        {
            Storage.Wipe();
            // WeatherCache's aggregator is a static that other tests may leave set, so a fresh one
            // is given here.
            WeatherCache.EventAggregator = new EventAggregator();
            WeatherCache.AllCaches = null;
            var current = new CurrentWeatherDto("Sunny", "72", "22", "50", "10", "75", "24", "40", "SW", "10:30 AM", "2026-12-14 10:30 AM");
            WeatherCache.Add(new List<IWeatherDto> { current, new ForecastDto("Tomorrow", "41", "5", "50", "10", "Cloudy") }, Place("cached", "Cached, UK"));

            // With the memory copy dropped, the checks below read the stored entry, so all eleven
            // current-weather fields and the forecast's six fields must survive the write and
            // read.
            WeatherCache.AllCaches = null;
            Assert.True(WeatherCache.ContainsValid("cached"));
            var cache = WeatherCache.Get("cached");
            Assert.Equal("Cached, UK", cache.Location.DisplayName);
            var reread = Assert.IsType<CurrentWeatherDto>(cache.Forecasts[0]);
            Assert.Equal(new[] { "Sunny", "72", "22", "50", "10", "75", "24", "40", "SW", "10:30 AM", "2026-12-14 10:30 AM" },
                new[] { reread.Condition, reread.CurrentTempFarenheit, reread.CurrentTempCelsius, reread.LowFarenheit, reread.LowCelsius, reread.HighFarenheit, reread.HighCelsius, reread.Humidity, reread.WindCondition, reread.ObservationTime, reread.LocalObservationTime });
            var day = Assert.IsType<ForecastDto>(cache.Forecasts[1]);
            Assert.Equal("Tomorrow 41 5 50 10 Cloudy", string.Join(" ", day.Day, day.LowFarenheit, day.LowCelsius, day.HighFarenheit, day.HighCelsius, day.Condition));

            // Back-dating the timestamp by 61 minutes puts it past the one-hour limit. Adding
            // another place writes the cache again, so the reread holds the old timestamp and
            // "cached" is neither valid nor returned.
            WeatherCache.Get("cached").Timestamp = DateTime.UtcNow.AddMinutes(-61);
            WeatherCache.Add(new List<IWeatherDto>(), Place("other", "Other"));
            WeatherCache.AllCaches = null;
            Assert.False(WeatherCache.ContainsValid("cached"));
            Assert.Null(WeatherCache.Get("cached"));
        }

        [Fact]
        public void SavedLocationsAreWrittenToLocationsTxtAndMovedOnceFromTheCache()
        {
            Storage.Wipe();
            var aggregator = new EventAggregator();
            var settings = new Settings(aggregator);
            settings.Locations.Add(Place("london", "London, UK"));
            settings.Locations.Save();
            // A second Settings on the same aggregator reads london back from storage with its
            // display name.
            Assert.Equal("London, UK", new Settings(aggregator).Locations.Single(l => l.Name == "london").DisplayName);

            Storage.Wipe();
            // Here the list sits only in Cache. The new Settings takes it and removes the key; a
            // third Settings still finds Paris, so the list was also written to storage.
            Cache.Add(Constants.LocationsKey, new List<LocationDto> { Place("paris", "Paris, France") });
            Assert.Equal("paris", new Settings(aggregator).Locations.Single().Name);
            Assert.False(Cache.Contains(Constants.LocationsKey));
            Assert.Equal("Paris, France", new Settings(aggregator).Locations.Single().DisplayName);
        }

        [Fact]
        public void LocationServiceSavesUnsavesAndRenames()
        {
            Storage.Wipe();
            var aggregator = new EventAggregator();
            var service = new LocationService(new Settings(aggregator));
            service.SaveLocation(Place("london", "london"));
            service.SaveLocation(Place("paris", "paris"));
            service.UpdateLocationDisplayName("london", "London, UK");
            // Renaming "rome", which was never saved, adds nothing. The expected order puts paris
            // before the renamed london.
            service.UpdateLocationDisplayName("rome", "Rome, Italy");
            Assert.Equal(new[] { "paris", "London, UK" }, service.GetSavedLocations().Select(l => l.DisplayName));

            service.UnsaveLocation("paris");
            // Unsaving an unknown name is ignored; after persisting, a new service on a new
            // Settings finds only london, with its new display name.
            service.UnsaveLocation("rome");
            service.PersistLocationsToIsolatedStorage();
            var saved = new LocationService(new Settings(aggregator)).GetSavedLocations();
            Assert.Equal("london:London, UK", string.Join(",", saved.Select(l => l.Name + ":" + l.DisplayName)));
        }
    }
}
