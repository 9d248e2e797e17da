/*
 * Holds shared strings used as storage keys, names, a format template and the weather feed
 * address. Every field is a mutable static rather than a const, so any code can reassign it at run
 * time. Settings reads its cache entries under FirstTimeKey, LocationsKey and UseAnalyticsKey.
 */
namespace Avalon.DualWeather.Infrastructure
{
    public static class Constants
    {
        public static string AnalyticsFavoriteLocationsEventKey = "Favorite Location";
        public static string AnalyticsLocationKey = "Location";
        public static string AnalyticsProductKey = "YOUR_ANALYTICS_PRODUCT_KEY";
        public static string AnalyticsProductKeyForDevelopment = "YOUR_ANALYTICS_DEVELOPMENT_PRODUCT_KEY";
        public static string AnalyticsSecondaryTileKey = "Secondary Tile";
        public static string AnalyticsTotalKey = "Total";
        public static string CurrentLocationKey = "CurrentLocation";
        public static string FirstTimeKey = "IsFirstTime";
        public static string LocationQueryString = "Location";
        public static string LocationsKey = "SavedLocations";
        /// <summary>
        /// Composite format string with three slots, for example formatting 72, 22 and "Sunny"
        /// gives "72°F 22°C  Sunny", with two spaces before the third value.
        /// </summary>
        public static string SecondaryTileTemplate = "{0}°F {1}°C  {2}";
        public static string UseAnalyticsKey = "UseAnayticsService";
        public static string BackgroundTaskName = "DWBackgroundTask";
        /// <summary>
        /// The weather feed's address; the environment variable WEATHER_SERVICE_URL replaces it.
        /// </summary>
        public static string WeatherServiceUrl = System.Environment.GetEnvironmentVariable("WEATHER_SERVICE_URL") ?? "http://free.worldweatheronline.com/feed/weather.ashx";
    }    
}
