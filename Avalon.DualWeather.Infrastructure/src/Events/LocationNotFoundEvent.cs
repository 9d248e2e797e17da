/*
 * Event payload carrying a search term and its error message.
 */
namespace Avalon.DualWeather.Infrastructure.Events
{
    public class LocationNotFoundEvent
    {
        public string SearchTerm { get; set; }
        public string ErrorMessage { get; set; }
    }
}
