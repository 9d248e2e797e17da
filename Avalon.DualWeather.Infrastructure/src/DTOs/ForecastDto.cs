/*
 * Record of a single forecast day, holding text values as given, read-only after construction and
 * usable wherever an IWeatherDto is expected.
 */
namespace Avalon.DualWeather.Infrastructure.DTOs
{
    public class ForecastDto : IWeatherDto
    {
        /// <summary>
        /// The order is low before high and Fahrenheit before Celsius, and the condition comes
        /// last, unlike in CurrentWeatherDto.
        /// </summary>
        public ForecastDto(string day, string lowF, string lowC, string highF, string highC, string condition)
        {
            Day = day;
            LowFarenheit = lowF;
            LowCelsius = lowC;
            HighFarenheit = highF;
            HighCelsius = highC;
            Condition = condition;
        }

        public string Condition { get; private set; }
        public string Day { get; private set; }
        public string HighCelsius { get; private set; }
        public string HighFarenheit { get; private set; }
        public string LowCelsius { get; private set; }
        public string LowFarenheit { get; private set; }
    }
}
