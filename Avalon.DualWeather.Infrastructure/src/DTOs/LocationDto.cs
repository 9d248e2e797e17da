/*
 * Location with two mutable strings; Settings stores both as XML attributes.
 */
namespace Avalon.DualWeather.Infrastructure.DTOs
{
    public class LocationDto
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
    }
}
