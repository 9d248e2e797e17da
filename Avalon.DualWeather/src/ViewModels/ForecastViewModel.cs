/*
 * Holds one day's forecast as strings: the day label, the low and high in Fahrenheit and Celsius,
 * and the condition text. All values are set once by the constructor, which
 * WeatherViewModelFactory calls with the fields of a ForecastDto.
 */
using Avalon.Common.ViewModels;

namespace Avalon.DualWeather.ViewModels
{
    public class ForecastViewModel : ViewModelBase, IWeatherViewModel
    {
        public ForecastViewModel(string day, string lowF, string lowC, string highF, string highC, string condition)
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

        public string Icon { get; private set; }

        public string LowCelsius { get; private set; }

        public string LowFarenheit { get; private set; }
    }
}
