/*
 * Immutable-by-default record of current weather readings, each kept as the raw string it was
 * given. No parsing or unit conversion happens here, so callers get back exactly what they passed
 * in. It implements IWeatherDto, so it can share one list with forecast records.
 */
namespace Avalon.DualWeather.Infrastructure.DTOs
{
    public class CurrentWeatherDto : IWeatherDto
    {
        /// <summary>
        /// The arguments are all positional strings with Fahrenheit before Celsius in each pair, so
        /// swapping two of them still compiles and silently stores the values in the wrong
        /// properties.
        /// </summary>
        public CurrentWeatherDto(string condition, string tempF, string tempC, string lowF, string lowC, string highF, string highC, string humidity,
            string windCondition, string observationTime, string localObservationTime)
        {
            Condition = condition;
            CurrentTempFarenheit = tempF;
            CurrentTempCelsius = tempC;
            LowFarenheit = lowF;
            LowCelsius = lowC;
            HighFarenheit = highF;
            HighCelsius = highC;
            Humidity = humidity;
            WindCondition = windCondition;
            ObservationTime = observationTime;
            LocalObservationTime = localObservationTime;
        }

        public string Condition { get; private set; }
        public string CurrentTempCelsius { get; private set; }
        public string CurrentTempFarenheit { get; private set; }
        public string HighCelsius { get; private set; }
        public string HighFarenheit { get; private set; }
        public string Humidity { get; private set; }
        public string Icon { get; private set; }
        /// <summary>
        /// Unlike most properties here, both observation times have public setters and can be
        /// replaced after construction.
        /// </summary>
        public string LocalObservationTime { get; set; }
        public string LowCelsius { get; private set; }
        public string LowFarenheit { get; private set; }
        public string ObservationTime { get; set; }
        public string WindCondition { get; private set; }
    }
}
