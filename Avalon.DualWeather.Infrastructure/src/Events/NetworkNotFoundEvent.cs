/*
 * Event payload carrying only the search term that was tried.
 */
namespace Avalon.DualWeather.Infrastructure.Events
{
    public class NetworkNotFoundEvent
    {
        public string SearchTerm { get; set; }
        public NetworkNotFoundEvent() { }
    }
}
