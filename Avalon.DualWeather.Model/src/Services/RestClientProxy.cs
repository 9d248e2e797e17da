/*
 * Declares a public class with no members, fields or behavior.
 */
namespace Avalon.DualWeather.Model.Services
{
    public class RestClientProxy
    {
    }
}
