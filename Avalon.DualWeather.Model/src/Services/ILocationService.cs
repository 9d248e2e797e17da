namespace Avalon.DualWeather.Model.Services
{
    #region Using Directives

    using Avalon.Common.Collections;
    using Avalon.DualWeather.Infrastructure.DTOs;

    #endregion

    /// <summary>
    /// Interface for a LocationService that wraps and encapsulates the App <see cref="Settings"/>
    /// related to Saved Locations.
    /// </summary>
    public interface ILocationService
    {
        #region Public Methods

        /// <summary>
        /// Gets the saved <see cref="LocationDto"/>s from Settings.
        /// </summary>
        /// <returns>
        /// The saved list of Locations.
        /// </returns>
        SaveableList<LocationDto> GetSavedLocations();

        /// <summary>
        /// Persists <see cref="Settings"/> to IsolatedStorage.
        /// </summary>
        void PersistLocationsToIsolatedStorage();

        /// <summary>
        /// Saves the specified location to <see cref="Settings"/>.
        /// </summary>
        /// <param name="location">
        /// The location to save.
        /// </param>
        void SaveLocation(LocationDto location);

        /// <summary>
        /// Removes the specified location from saved settings.
        /// </summary>
        /// <param name="location">
        /// The location to remove.
        /// </param>
        void UnsaveLocation(string location);

        /// <summary>
        /// Updates the location display name.
        /// </summary>
        /// <param name="name">
        /// The name of the location to update.
        /// </param>
        /// <param name="newDisplayName">
        /// The new display name.
        /// </param>
        void UpdateLocationDisplayName(string name, string newDisplayName);

        #endregion
    }
}
