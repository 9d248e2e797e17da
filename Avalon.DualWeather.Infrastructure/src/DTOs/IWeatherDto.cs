/*
 * Read-only condition and high/low temperatures in both scales, letting current and forecast
 * records share one list.
 */
namespace Avalon.DualWeather.Infrastructure.DTOs
{
    public interface IWeatherDto
    {
        string Condition { get; }
        string HighCelsius { get; }
        string HighFarenheit { get; }
        string LowCelsius { get; }
        string LowFarenheit { get; }
    }
}
