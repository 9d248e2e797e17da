/*
 * Two implementations of the weather service, each delivering a WeatherReadyEvent with a forecast
 * list and a location to the caller's callback. The dummy builds random current conditions plus
 * fixed forecasts on a BackgroundWorker and calls back on that worker thread. The real service
 * answers from WeatherCache when a fresh entry exists. Otherwise it stores the callback by search
 * term, sends an XML request and maps the response handle back to that term. Its response handler
 * runs on the UI thread, turns the XML into DTOs, adds them to WeatherCache and invokes the stored
 * callback, or publishes an error event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using RestSharp;

namespace Avalon.DualWeather.Model.Services
{
    public class WeatherServiceDummy : IWeatherService
    {
        /// <summary>
        /// Eleven condition texts; one is picked at random for each generated current weather.
        /// </summary>
        private static readonly List<string> _adjectives;

        static WeatherServiceDummy()
        {
            _adjectives = new List<string> { "Windy", "Cloudy", "Sunny", "Nice", "Blustery", "Super Sunny", "Really really hot", "Wooo, Doggy!", "Scorcher!", "Meh...", "I've seen worse." };
        }

        private BackgroundWorker _worker;

        public WeatherServiceDummy(IEventAggregator eventAggregator)
        {
        }

        public DateTime TodaysDate
        {
            get { return DateTime.Now; }
            set { throw new NotImplementedException(); }
        }

        public void GetWeather(string location, Action<WeatherReadyEvent> successCallback)
        {
            // A new worker is made on each call and the field keeps only the latest, so
            // overlapping calls run independently and each one invokes its own callback.
            _worker = new BackgroundWorker();
            _worker.DoWork += (sender, args) => 
            {
                // The first entry is the random current weather; the four after it are identical
                // fixed forecasts. Nothing on this path reads or writes WeatherCache.
                var forecasts = new List<IWeatherDto>
                {
                    CreateNewCurrentWeatherDto(),
                    new ForecastDto("Monday", "40", "5", "60", "15", "Cloudy"),
                    new ForecastDto("Monday", "40", "5", "60", "15", "Cloudy"),
                    new ForecastDto("Monday", "40", "5", "60", "15", "Cloudy"),
                    new ForecastDto("Monday", "40", "5", "60", "15", "Cloudy")
                };

                var currentWeatherLocation = new LocationDto
                {
                    Name = location,
                    DisplayName = location
                };

                // Runs on the worker's background thread rather than on the caller's thread.
                successCallback(new WeatherReadyEvent
                {
                    Forecasts = forecasts,
                    Location = currentWeatherLocation
                });
            };

            _worker.RunWorkerAsync();
        }

        private static CurrentWeatherDto CreateNewCurrentWeatherDto()
        {
            var rnd = new Random();
            // Current is 0 to 114 °F, max is current plus 0 to 9 and min is current minus 0 to 9,
            // so min ≤ current ≤ max and min can fall to −9. With current 50, draws of 7 and 3
            // give max 57 and min 47.
            int farenheitNow = rnd.Next(115);
            int farenheitMax = farenheitNow + rnd.Next(10);
            int farenheitMin = farenheitNow - rnd.Next(10);
            // Humidity runs 0 to 99, sunrise hour 0 to 23 and sunrise minute 0 to 58.
            int humidity = rnd.Next(100);
            int hourSunrise = rnd.Next(24); 
            int minuteSunrise = rnd.Next(59);
            // Parts are not zero-padded: hour 7 and minute 5 give "7:5".
            string sunrise = string.Format("{0}:{1}", hourSunrise, minuteSunrise);
            int hourSunset = rnd.Next(24);
            string sunset = string.Format("{0}:{1}", hourSunset, minuteSunrise);

            // Each Celsius value is converted from its Fahrenheit value, not drawn separately, and
            // the wind text is "Windy" or "Not Windy" with equal odds.
            var currentWeather = new CurrentWeatherDto(
                _adjectives[rnd.Next(_adjectives.Count)],
                farenheitNow.ToString(), FarenheitToCelcius(farenheitNow).ToString(),
                farenheitMin.ToString(), FarenheitToCelcius(farenheitMin).ToString(),
                farenheitMax.ToString(), FarenheitToCelcius(farenheitMax).ToString(),
                humidity.ToString(),
                string.Format("{0}Windy", (rnd.Next(2) == 0 ? "Not " : "")),
                sunrise, sunset);

            return currentWeather;
        }

        private static int FarenheitToCelcius(int temp)
        {
            // Integer math multiplies before dividing and truncates toward zero: 100 °F gives 68 ×
            // 5 / 9 = 340 / 9 = 37, and 0 °F gives −160 / 9 = −17. Dividing first would lose more,
            // as 68 / 9 × 5 is 35.
            return ((temp - 32) * 5 / 9);
        }
    }

    public class WeatherService : IWeatherService
    {
        /// <summary>
        /// Day labels; Today also selects the branch that merges current conditions into a
        /// CurrentWeatherDto.
        /// </summary>
        private const string Today = "Today";
        private const string Tomorrow = "Tomorrow";

        /// <summary>
        /// Maps each in-flight request handle to its search term. An entry is added after
        /// ExecuteAsync returns and removed when a response with a non-failing status is handled.
        /// </summary>
        private readonly Dictionary<RestRequestAsyncHandle, string> _asyncHandles;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRestClient _restClient;
        /// <summary>
        /// Holds the latest callback per search term. Entries are never removed, so the response
        /// handler always finds one for a term that GetWeather sent.
        /// </summary>
        private readonly Dictionary<string, Action<WeatherReadyEvent>> _successCallbacks = new Dictionary<string, Action<WeatherReadyEvent>>();

        public WeatherService(IEventAggregator eventAggregator, IRestClient restClient)
        {
            _eventAggregator = eventAggregator;
            _restClient = restClient;
            _asyncHandles = new Dictionary<RestRequestAsyncHandle, string>();

            // Day labels are worked out against this value, not against the clock at response
            // time, so an instance keeps its construction date until TodaysDate is assigned.
            TodaysDate = DateTime.Now;
        }

        public DateTime TodaysDate { get; set; }

        public void GetWeather(string location, Action<WeatherReadyEvent> successCallback)
        {
            if ( successCallback == null )
            {
                throw new ArgumentNullException("You need to register the callback first. Duh.");
            }

            // A hit calls back synchronously on the caller's thread, passes the cached list itself
            // rather than a copy, and sends no request. Get cannot return null here, as
            // ContainsValid has just found an entry with that name.
            if ( WeatherCache.ContainsValid(location) )
            {
                var cache = WeatherCache.Get(location);
                successCallback(new WeatherReadyEvent 
                { 
                    Forecasts = cache.Forecasts,
                    Location = cache.Location
                });
                return;
            }

            // The latest callback for a location replaces any earlier one, so the same term can be
            // asked again after an unknown place or a missing network.
            _successCallbacks[location] = successCallback;

            // With no network, only NetworkNotFoundEvent is published and the callback stays
            // registered, so a later call for the same term can try again.
            if ( Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType != Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None )
            {
                _restClient.BaseUrl = new Uri(Constants.WeatherServiceUrl);

                var request = new RestRequest(Method.GET);
                request.AddParameter("format", "xml");
                // Spaces become plus signs, so "hong kong" is sent as "hong+kong", while the term
                // stored for the response keeps its spaces.
                request.AddParameter("q", location.Replace(" ", "+"));
                request.AddParameter("key", "YOUR_API_KEY");
                // Four days are asked for; the handler makes one entry for each weather element
                // that comes back.
                request.AddParameter("num_of_days", "4");
                request.AddParameter("extra", "localObsTime");

                // The location is kept in _asyncHandles, where the response handler reads it. Responses
                // are handled on the UI thread, one at a time, as the cache and these tables are shared.
                var asyncHandle = _restClient.ExecuteAsync(request, (response, handle) => DispatcherHelper.InvokeOnUiThread(() => HandleForecastResponse(response, handle)));
                _asyncHandles.Add(asyncHandle, location);
            }
            else
            {
                _eventAggregator.Publish(new NetworkNotFoundEvent
                {
                    SearchTerm = location
                });
            }
        }

        private void HandleForecastResponse(IRestResponse response, RestRequestAsyncHandle restRequestAsyncHandle)
        {
            // A failing status reports the transport error text and stops here: the callback is
            // not invoked and nothing is cached.
            switch (response.ResponseStatus)
            {
                case ResponseStatus.None:
                case ResponseStatus.Error:
                case ResponseStatus.TimedOut:
                    _eventAggregator.Publish(new SomethingBadHappenedEvent
                    {
                        ErrorMessage = response.ErrorMessage
                    });
                    return;
                // Any other status, such as Completed, goes on to parsing. The HTTP status code is
                // not examined, so content that is not XML fails in Parse and lands in the catch
                // below.
                default:
                    string location = string.Empty;
                    // Without the handle the search term cannot be recovered, so the raw content
                    // is reported in its place.
                    if ( _asyncHandles.ContainsKey(restRequestAsyncHandle) )
                    {
                        location = _asyncHandles[restRequestAsyncHandle];
                        _asyncHandles.Remove(restRequestAsyncHandle);
                    }
                    else
                    {
                        _eventAggregator.Publish(new SomethingBadHappenedEvent
                        {
                            ErrorMessage = string.Format("No async handler. Returned Content: {0}", response.Content)
                        });
                        return;
                    }

                    var forecasts = new List<IWeatherDto>();
                    string locationDisplayNameFromService = string.Empty;
                    try
                    {
                        var xml = System.Xml.Linq.XElement.Parse(response.Content);
                        // Only an error element directly under the root counts as an unknown
                        // location; the term is echoed back in the event.
                        if ( xml.Element("error") != null )
                        {
                            _eventAggregator.Publish(new LocationNotFoundEvent
                            {
                                SearchTerm = location,
                                ErrorMessage = string.Format("{0} is not recognized as a city or valid zip code. Sorry.", location)
                            });
                            return;
                        }
                        // First throws when there is no current_condition, and the catch turns
                        // that into SomethingBadHappenedEvent.
                        var currentWeather = xml.Descendants("current_condition").First();

                        var allForecast = xml.Descendants("weather");
                        // The service's echo of the query becomes the display name, while the
                        // caller's term stays the Name used as the cache key and the callback key.
                        locationDisplayNameFromService = xml.Element("request").Element("query").Value;

                        foreach ( var dailyForecast in allForecast )
                        {
                            var localObservationTime = currentWeather.Element("localObsDateTime").Value;
                            var lowFarenheit = dailyForecast.Element("tempMinF").Value;
                            var lowCelcius = dailyForecast.Element("tempMinC").Value;
                            var highFarenheit = dailyForecast.Element("tempMaxF").Value;
                            var highCelcius = dailyForecast.Element("tempMaxC").Value;

                            string day;
                            // If TodaysDate is a Tuesday, a forecast dated that Tuesday becomes
                            // Today, Wednesday becomes Tomorrow and Thursday keeps its weekday
                            // name. Only the date parts are compared, so the time of day plays no
                            // part.
                            if ( TodaysDate.Date == DateTime.Parse(dailyForecast.Element("date").Value).Date )
                            {
                                day = Today;
                            }
                            else if ( TodaysDate.AddDays(1).Date == DateTime.Parse(dailyForecast.Element("date").Value).Date )
                            {
                                day = Tomorrow;
                            }
                            else
                            {
                                day = DateTime.Parse(dailyForecast.Element("date").Value).DayOfWeek.ToString();
                            }

                            IWeatherDto forecast; 
                            // Only the Today entry carries current temperature, humidity, wind and
                            // observation times, combined with that day's low and high. If no
                            // returned date matches TodaysDate, the list holds forecasts only.
                            if ( day == Today )
                            {
                                forecast = new CurrentWeatherDto(
                                    currentWeather.Element("weatherDesc").Value.Trim(),
                                    currentWeather.Element("temp_F").Value,
                                    currentWeather.Element("temp_C").Value,
                                    lowFarenheit, lowCelcius, highFarenheit, highCelcius,
                                    currentWeather.Element("humidity").Value,
                                    currentWeather.Element("winddir16Point").Value,
                                    currentWeather.Element("observation_time").Value,
                                    localObservationTime);
                            }
                            else
                            {
                                forecast = new ForecastDto(day, lowFarenheit, lowCelcius, highFarenheit, highCelcius, dailyForecast.Element("weatherDesc").Value.Trim());
                            }

                            forecasts.Add(forecast);
                        }
                    }
                    catch ( Exception ex )
                    {
                        // A parse failure is reported like a transport failure: nothing is cached
                        // and the pending callback stays registered.
                        _eventAggregator.Publish(new SomethingBadHappenedEvent
                        {
                            ErrorMessage = string.Format("Returned Content: {0}", response.Content),
                            Exception = ex
                        });
                        return;
                    }

                    // Name keeps the caller's original term, so a later GetWeather with the same
                    // text finds this entry through WeatherCache.
                    var currentWeatherLocation = new LocationDto
                    {
                        DisplayName = locationDisplayNameFromService,
                        Name = location
                    };

                    // Caching, and the save to isolated storage inside Add, happen before the
                    // callback, so the entry exists even if the callback throws.
                    WeatherCache.Add(forecasts, currentWeatherLocation);

                    // The lookup always succeeds, because GetWeather stores the callback before
                    // sending the request and nothing removes it. It runs on the UI thread through
                    // the dispatch set up in GetWeather.
                    _successCallbacks[location].Invoke(new WeatherReadyEvent
                    {
                        Forecasts = forecasts,
                        Location = currentWeatherLocation
                    });
                    break;
            }
        }
    }
}
