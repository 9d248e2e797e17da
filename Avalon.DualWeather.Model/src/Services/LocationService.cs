namespace Avalon.DualWeather.Model.Services
{
    #region Using Directives

    using System.Linq;

    using Avalon.Common.Collections;
    using Avalon.DualWeather.Infrastructure;
    using Avalon.DualWeather.Infrastructure.DTOs;

    #endregion

    /// <summary>
    /// Service class that uses persists saved Locations settings
    /// </summary>
    public class LocationService : ILocationService
    {
        #region Fields

        private readonly Settings _settings;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationService"/> class.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        public LocationService(Settings settings)
        {
            this._settings = settings;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the saved locations.
        /// </summary>
        /// <returns>
        /// The saved locations as a <see cref="SaveableList"/> of <see cref="LocationDto"/>.
        /// </returns>
        public SaveableList<LocationDto> GetSavedLocations()
        {
            // Returns the live list held by the settings, not a copy, so callers' changes act on
            // the saved data directly.
            return this._settings.Locations;
        }

        /// <summary>
        /// Persists <see cref="Settings"/> to IsolatedStorage.
        /// </summary>
        public void PersistLocationsToIsolatedStorage()
        {
            // Changes made by SaveLocation, UnsaveLocation and UpdateLocationDisplayName stay in
            // memory until this is called.
            this._settings.Locations.Save();
        }

        /// <summary>
        /// Adds a new Location to settings.
        /// </summary>
        /// <param name="location">
        /// The location to save.
        /// </param>
        public void SaveLocation(LocationDto location)
        {
            // Nothing is checked here, so a location whose Name is already saved is added a second
            // time.
            this._settings.Locations.Add(location);
        }

        /// <summary>
        /// Removes the specified location from saved settings.
        /// </summary>
        /// <param name="location">
        /// The location to remove.
        /// </param>
        public void UnsaveLocation(string location)
        {
            // Only the first location whose Name matches is removed, so a duplicated name leaves
            // the others saved. An unknown name does nothing.
            var savedLocation =
                this._settings.Locations.FirstOrDefault(l => l.Name == location);

            if (savedLocation != null)
            {
                this._settings.Locations.Remove(savedLocation);
            }
        }

        /// <summary>
        /// Updates the location display name.
        /// </summary>
        /// <param name="name">
        /// The name of the location to update.
        /// </param>
        /// <param name="newDisplayName">
        /// The new display name.
        /// </param>
        public void UpdateLocationDisplayName(string name, string newDisplayName)
        {
            var location =
                this._settings.Locations.FirstOrDefault(ld => ld.Name == name);

            // An unknown name or an empty or null display name leaves the list unchanged, with no
            // error.
            if (location != null && !string.IsNullOrEmpty(newDisplayName))
            {
                // Removing and re-adding around the change moves the renamed location to the end
                // of the list and gives the list an add to react to, which an in-place property
                // change would not. Both steps are needed together, or the entry is lost.
                this._settings.Locations.Remove(location);

                location.DisplayName = newDisplayName;

                this._settings.Locations.Add(location);
            }
        }

        #endregion
    }
}
