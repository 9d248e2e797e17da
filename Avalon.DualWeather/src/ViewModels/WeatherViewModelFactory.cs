using Avalon.DualWeather.Infrastructure.DTOs;

namespace Avalon.DualWeather.ViewModels
{
    /// <summary>
    /// Maps service DTOs to view models by their concrete type. The current-weather check comes
    /// first.
    /// </summary>
    public static class WeatherViewModelFactory
    {
        public static IWeatherViewModel CreateViewModel(IWeatherDto dto)
        {
            var currentDto = dto as CurrentWeatherDto;
            if (currentDto != null)
            {
                var vm = currentDto;
                return new CurrentWeatherViewModel(vm.Condition, vm.CurrentTempFarenheit, vm.CurrentTempCelsius, vm.LowFarenheit, vm.LowCelsius, vm.HighFarenheit, vm.HighCelsius, vm.Humidity, vm.WindCondition, vm.ObservationTime, vm.LocalObservationTime);
            }
            var forecastDto = dto as ForecastDto;
            if (forecastDto != null)
            {
                var vm = forecastDto;
                return new ForecastViewModel(vm.Day, vm.LowFarenheit, vm.LowCelsius, vm.HighFarenheit, vm.HighCelsius, vm.Condition);
            }

            // Unrecognised DTO types give null, and callers must expect it.
            return null;
        }
    }
}
