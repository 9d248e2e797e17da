/*
 * Holds one current-conditions reading as display strings in both Fahrenheit and Celsius, built by
 * WeatherViewModelFactory from a CurrentWeatherDto. The location's local clock time is derived
 * once at construction from the gap between its two observation timestamps. The time properties
 * format it as 24-hour or 12-hour according to the current culture.
 */
using System;
using System.Globalization;
using Avalon.Common.ViewModels;

namespace Avalon.DualWeather.ViewModels
{
    public class CurrentWeatherViewModel : ViewModelBase, IWeatherViewModel
    {
        public CurrentWeatherViewModel(string condition, string tempF, string tempC,
                                       string lowF, string lowC, string highF, string highC,
                                       string humidity, string windCondition,
                                       string observationTime, string localObservationTime)
        {
            this.Condition = condition;
            this.CurrentTempFarenheit = tempF;
            this.CurrentTempCelsius = tempC;
            this.LowFarenheit = lowF;
            this.LowCelsius = lowC;
            this.HighFarenheit = highF;
            this.HighCelsius = highC;
            // Humidity is stored preformatted, e.g. "55" becomes "Humidity: 55%".
            this.Humidity = String.Format("Humidity: {0}%", humidity);
            this.WindCondition = windCondition;

            // Both times are parsed with the current culture; a string DateTime.Parse cannot read
            // makes the constructor throw.
            DateTime observationDateTime = DateTime.Parse(observationTime);
            DateTime localObservationDateTime = DateTime.Parse(localObservationTime);
            DateTime currentUtcTime = DateTime.UtcNow;
            // Example: observation "8:30" and local "4:30" give an offset of -4 hours, so
            // LocalTime is the current UTC time minus 4 hours. The value is fixed at construction
            // and does not advance afterwards.
            TimeSpan locationUtcOffset = localObservationDateTime.Subtract(observationDateTime); // diff between "observation_time" and "local_observation_time"
            LocalTime = currentUtcTime + locationUtcOffset;
        }

        public string Condition { get; private set; }

        public string CurrentTempCelsius { get; private set; }

        public string CurrentTempFarenheit { get; private set; }

        public string HighCelsius { get; private set; }

        public string HighFarenheit { get; private set; }

        public string Humidity { get; private set; }

        public string Icon { get; private set; }

        public DateTime LocalTime { get; set; }

        public string LocalTimeAMPMDesignator
        {
            get 
            {
                var currentInfo = DateTimeFormatInfo.CurrentInfo;
                // A long time pattern containing H means the culture uses a 24-hour clock, so no
                // AM/PM designator is shown.
                if (currentInfo != null && currentInfo.LongTimePattern.Contains("H"))
                {
                    return "";
                }
                return LocalTime.ToString("tt");
            }
        }

        public string LocalTimeString
        {
            get
            {
                var currentInfo = DateTimeFormatInfo.CurrentInfo;
                // Same 24-hour test as LocalTimeAMPMDesignator; 12-hour cultures get "hh:mm" and
                // show the designator separately, e.g. 16:05 appears as "04:05" plus "PM".
                string format = currentInfo != null && currentInfo.LongTimePattern.Contains("H") ? "HH:mm" : "hh:mm";
                return LocalTime.ToString(format);
            }
        }

        public string LowCelsius { get; private set; }

        public string LowFarenheit { get; private set; }

        public string WindCondition { get; private set; }
    }
}
