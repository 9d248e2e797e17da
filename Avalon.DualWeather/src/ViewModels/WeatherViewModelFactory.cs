/*
 * Maps each weather DTO from the weather service to its matching view model by runtime type.
 * Current conditions become a CurrentWeatherViewModel and daily forecasts become a
 * ForecastViewModel, with the DTO fields passed straight through.
 */
using Avalon.DualWeather.Infrastructure.DTOs;

namespace Avalon.DualWeather.ViewModels
{
    public static class WeatherViewModelFactory
    {
        public static IWeatherViewModel CreateViewModel(IWeatherDto dto)
        {
            var currentDto = dto as CurrentWeatherDto;
            if (currentDto != null)
            {
                return new CurrentWeatherViewModel(currentDto.Condition, currentDto.CurrentTempFarenheit, currentDto.CurrentTempCelsius, currentDto.LowFarenheit, currentDto.LowCelsius, currentDto.HighFarenheit, currentDto.HighCelsius, currentDto.Humidity, currentDto.WindCondition, currentDto.ObservationTime, currentDto.LocalObservationTime);
            }
            var forecastDto = dto as ForecastDto;
            if (forecastDto != null)
            {
                return new ForecastViewModel(forecastDto.Day, forecastDto.LowFarenheit, forecastDto.LowCelsius, forecastDto.HighFarenheit, forecastDto.HighCelsius, forecastDto.Condition);
            }

            // Any other IWeatherDto, or a null one, gives null.
            return null;
        }
    }
}
