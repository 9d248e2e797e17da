/*
 * Event payload carrying a location and a list that mixes current and forecast records through
 * IWeatherDto.
 */
using System.Collections.Generic;
using Avalon.DualWeather.Infrastructure.DTOs;

namespace Avalon.DualWeather.Infrastructure.Events
{
    public class WeatherReadyEvent
    {
        public List<IWeatherDto> Forecasts { get; set; }
        public LocationDto Location { get; set; }
    }
}
