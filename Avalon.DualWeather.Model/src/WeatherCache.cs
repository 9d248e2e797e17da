/*
 * Keeps forecasts per location in a static list that is loaded lazily from an XML file in isolated
 * storage and rewritten in full on every Add. Each entry holds a forecast list, a location and a
 * UTC timestamp, and it counts as valid for one hour after that timestamp. Add, ContainsValid and
 * Get each load the list on first use; Add replaces any entry with the same Location.Name and then
 * saves. Both file operations report failures through the static EventAggregator, which must be
 * set before a load or save fails because the catch blocks publish through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using System.Xml.Linq;

namespace Avalon.DualWeather.Model
{
    public class WeatherCache
    {
        /// <summary>
        /// Null until first loaded. Each static entry point loads it before use, and a failed load
        /// leaves an empty list, so callers never see null.
        /// </summary>
        internal static List<WeatherCache> AllCaches;

        /// <summary>
        /// Stamps new data with the current UTC time, which starts its one-hour validity.
        /// </summary>
        public WeatherCache(List<IWeatherDto> forecasts, LocationDto location)
        {
            Forecasts = forecasts;
            Location = location;
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Used when loading, so a restored entry keeps the time it was fetched and expires on the
        /// same schedule as before the app restarted.
        /// </summary>
        private WeatherCache(List<IWeatherDto> forecasts, LocationDto location, DateTime timestamp)
        {
            Forecasts = forecasts;
            Location = location;
            Timestamp = timestamp;
        }

        public static IEventAggregator EventAggregator { get; set; }

        public List<IWeatherDto> Forecasts { get; private set; }
        public LocationDto Location { get; private set; }
        /// <summary>
        /// Compared against DateTime.UtcNow. A value read back from the file has no UTC kind, but
        /// DateTime comparison looks only at ticks, so it still behaves as UTC.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public static void Add(List<IWeatherDto> forecasts, LocationDto location)
        {
            if ( AllCaches == null )
            {
                RefreshWeatherCachesFromIsolatedStorage();
            }

            // Names are compared with ==, so matching is exact and case-sensitive. Single throws
            // if two entries share a name; Add itself never leaves duplicates.
            if ( AllCaches.Any(w => w.Location.Name == location.Name) )
            {
                AllCaches.Remove(AllCaches.Single(w => w.Location.Name == location.Name));
            }

            // For example, an entry for "london" cached ninety minutes ago is removed and replaced
            // here, and the new timestamp gives it a fresh hour.
            AllCaches.Add(new WeatherCache(forecasts, location));
            // Every Add rewrites the whole file from the in-memory list, including entries that
            // have expired in memory but were never replaced.
            SaveWeatherCachesToIsolatedStorage();
        }

        public static bool ContainsValid(string location)
        {
            if ( AllCaches == null )
            {
                RefreshWeatherCachesFromIsolatedStorage();
            }

            // Valid through the hour, inclusive: an entry stamped at 10:00 UTC passes until 11:00
            // UTC and fails after that.
            return AllCaches.Any(c => c.Location.Name == location && c.Timestamp.AddHours(1) >= DateTime.UtcNow);
        }

        public static WeatherCache Get(string location)
        {
            if ( AllCaches == null )
            {
                RefreshWeatherCachesFromIsolatedStorage();
            }

            // Ignores age, so it can return an expired entry; GetWeather checks ContainsValid
            // first. Returns null when no entry has the name and throws if more than one does.
            return AllCaches.SingleOrDefault(w => w.Location.Name == location);
        }

        /// <summary>
        /// Replaces AllCaches with the contents of the cache file. On any exception it publishes an
        /// error event, and the list keeps whatever was added before the failure (none if the file
        /// could not be opened).
        /// </summary>
        private static void RefreshWeatherCachesFromIsolatedStorage()
        {
            try
            {
                IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication();

                // OpenOrCreate makes the first run create an empty file, which reads as an empty
                // string and yields an empty list.
                using ( var fileStream = new IsolatedStorageFileStream(CacheStrings.WeatherCacheFileName, FileMode.OpenOrCreate, isolatedStore) )
                {
                    using ( StreamReader reader = new StreamReader(fileStream) )
                    {
                        // Read the entire file.
                        var xml = reader.ReadToEnd();
                        // The list is replaced before parsing, so anything held in memory is
                        // dropped even when the file turns out to be empty.
                        AllCaches = new List<WeatherCache>();
                        if ( !string.IsNullOrEmpty(xml) )
                        {
                            IEnumerable<XElement> weatherCacheElements = XElement.Parse(xml).Elements(CacheStrings.WeatherCache);
                            foreach ( var weatherCacheElement in weatherCacheElements )
                            {
                                // The timestamp was written with ToString and is read back with
                                // DateTime.Parse, both in the current culture, so the text
                                // round-trips only while the culture is unchanged. A parse failure
                                // ends the whole load in the catch.
                                var timestamp = DateTime.Parse(weatherCacheElement.Element(CacheStrings.Timestamp).Value);
                                // A stale entry is skipped, and the entries after it are still
                                // loaded.
                                if ( timestamp.AddHours(1) < DateTime.UtcNow )
                                {
                                    // This stuff is too old, and it's gross.
                                    continue;
                                }

                                // Entries that reach this point pass the same one-hour test
                                // ContainsValid applies, as of load time.
                                IEnumerable<XElement> forecastElements = weatherCacheElement.Elements(CacheStrings.Forecast);
                                // Both location attributes are required; a missing one throws and
                                // stops the load, keeping only the entries read so far.
                                var location = new LocationDto
                                {
                                    DisplayName = weatherCacheElement.Element(CacheStrings.Location).Attribute(CacheStrings.DisplayName).Value,
                                    Name = weatherCacheElement.Element(CacheStrings.Location).Attribute(CacheStrings.LocationName).Value
                                };

                                var forecasts = new List<IWeatherDto>();
                                foreach ( var forecastElement in forecastElements )
                                {
                                    var lowFarenheit = forecastElement.Element(CacheStrings.LowF).Value;
                                    var lowCelsius = forecastElement.Element(CacheStrings.LowC).Value;
                                    var highFarenheit = forecastElement.Element(CacheStrings.HighF).Value;
                                    var highCelsius = forecastElement.Element(CacheStrings.HighC).Value;
                                    var condition = forecastElement.Element(CacheStrings.Condition).Value.Trim();

                                    IWeatherDto dto;
                                    // Any type value other than CurrentWeather is read as a day
                                    // forecast, which then needs a Day element.
                                    if ( forecastElement.Attribute(CacheStrings.Type).Value == CacheStrings.CurrentWeather )
                                    {
                                        dto = new CurrentWeatherDto(condition,
                                                                    forecastElement.Element(CacheStrings.TempF).Value,
                                                                    forecastElement.Element(CacheStrings.TempC).Value,
                                                                    lowFarenheit, lowCelsius,
                                                                    highFarenheit, highCelsius,
                                                                    forecastElement.Element(CacheStrings.Humidity).Value,
                                                                    forecastElement.Element(CacheStrings.WindDirection).Value,
                                                                    forecastElement.Element(CacheStrings.ObservationTime).Value,
                                                                    forecastElement.Element(CacheStrings.LocalObsDateTime).Value);
                                    }
                                    else
                                    {
                                        var day = forecastElement.Element(CacheStrings.Day).Value;
                                        dto = new ForecastDto(day, lowFarenheit, lowCelsius, highFarenheit, highCelsius, condition);
                                    }

                                    forecasts.Add(dto);
                                }

                                // Loaded entries keep the stored timestamp, not the load time.
                                AllCaches.Add(new WeatherCache(forecasts, location, timestamp));
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // Keeps entries added before the failure. The null check matters only when the
                // exception came before the list was created, as when the store or the file cannot
                // be opened.
                AllCaches = AllCaches ?? new List<WeatherCache>();
                EventAggregator.Publish(new SomethingBadHappenedEvent
                {
                    ErrorMessage = "Isolated Storage Reading Error",
                    Exception = ex
                });
            }
        }

        private static void SaveWeatherCachesToIsolatedStorage()
        {
            try
            {
                IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication();

                // Create truncates the existing file, so the file mirrors the whole in-memory list
                // rather than adding to it.
                using ( var fileStream = new IsolatedStorageFileStream(CacheStrings.WeatherCacheFileName, FileMode.Create, isolatedStore) )
                {
                    using ( StreamWriter writer = new StreamWriter(fileStream) )
                    {
                        var allCachesContainerXml = new XElement(CacheStrings.RootElement);

                        foreach ( var weatherCache in AllCaches )
                        {
                            var weatherCacheXml = new XElement(CacheStrings.WeatherCache);
                            weatherCacheXml.Add(new XElement(CacheStrings.Location,
                                                             new XAttribute(CacheStrings.DisplayName, weatherCache.Location.DisplayName),
                                                             new XAttribute(CacheStrings.LocationName, weatherCache.Location.Name)));
                            // Written in the current culture's format, which the load reads back
                            // with DateTime.Parse.
                            weatherCacheXml.Add(new XElement(CacheStrings.Timestamp) 
                            { 
                                Value = weatherCache.Timestamp.ToString()
                            });

                            foreach ( var forecast in weatherCache.Forecasts )
                            {
                                var forecastXml = new XElement(CacheStrings.Forecast);
                                forecastXml.Add(new XElement(CacheStrings.LowF) { Value = forecast.LowFarenheit });
                                forecastXml.Add(new XElement(CacheStrings.LowC) { Value = forecast.LowCelsius });
                                forecastXml.Add(new XElement(CacheStrings.HighF) { Value = forecast.HighFarenheit });
                                forecastXml.Add(new XElement(CacheStrings.HighC) { Value = forecast.HighCelsius });
                                forecastXml.Add(new XElement(CacheStrings.Condition) { Value = forecast.Condition });

                                // The Type attribute written here is what the load uses to choose
                                // between CurrentWeatherDto and ForecastDto.
                                if ( forecast is CurrentWeatherDto )
                                {
                                    var currentWeather = forecast as CurrentWeatherDto;
                                    forecastXml.Add(new XAttribute(CacheStrings.Type, CacheStrings.CurrentWeather));
                                    forecastXml.Add(new XElement(CacheStrings.LocalObsDateTime) { Value = currentWeather.LocalObservationTime });
                                    forecastXml.Add(new XElement(CacheStrings.TempF) { Value = currentWeather.CurrentTempFarenheit });
                                    forecastXml.Add(new XElement(CacheStrings.TempC) { Value = currentWeather.CurrentTempCelsius });
                                    forecastXml.Add(new XElement(CacheStrings.Humidity) { Value = currentWeather.Humidity });
                                    forecastXml.Add(new XElement(CacheStrings.WindDirection) { Value = currentWeather.WindCondition });
                                    forecastXml.Add(new XElement(CacheStrings.ObservationTime) { Value = currentWeather.ObservationTime });
                                }
                                else
                                {
                                    forecastXml.Add(new XAttribute(CacheStrings.Type, CacheStrings.Forecast));
                                    // Anything that is not a CurrentWeatherDto is cast to
                                    // ForecastDto; any other IWeatherDto type yields null, throws
                                    // on Day, and ends the save in the catch.
                                    forecastXml.Add(new XElement(CacheStrings.Day) { Value = (forecast as ForecastDto).Day });
                                }

                                weatherCacheXml.Add(forecastXml);
                            }

                            allCachesContainerXml.Add(weatherCacheXml);
                        }

                        // Write the entire file.
                        allCachesContainerXml.Save(writer);
                    }
                }
            }
            catch ( Exception ex )
            {
                // Failures are reported rather than thrown, so the in-memory list keeps the new
                // data even when the file does not.
                EventAggregator.Publish(new SomethingBadHappenedEvent
                {
                    ErrorMessage = "Isolated Storage Writing Error",
                    Exception = ex
                });
            }
        }
    }
}
