namespace Avalon.DualWeather.ViewModels
{
    /// <summary>
    /// A page entry of a location: current weather or one forecast day.
    /// </summary>
    public interface IWeatherViewModel
    {
    }
}
