namespace Avalon.DualWeather.Model.Services
{
    #region Using Directives

    using System;

    using Avalon.DualWeather.Infrastructure.Events;

    #endregion

    /// <summary>
    /// Service interface to define operations for retrieving weather.
    /// </summary>
    public interface IWeatherService
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the today's date.
        /// </summary>
        /// <value>
        /// The value of today's date.
        /// </value>
        DateTime TodaysDate { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the weather for the supplied location.
        /// </summary>
        /// <param name="location">
        /// The location to get the weather for.
        /// </param>
        /// <param name="successCallback">
        /// The success callback to execute with the response.
        /// </param>
        void GetWeather(string location, Action<WeatherReadyEvent> successCallback);

        #endregion
    }
}
