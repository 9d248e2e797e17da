/*
 * Returns a fixed set of ten sample locations through the location service interface, building a
 * new list on every call so changes made by one caller never show up in the next. Saving, unsaving
 * and persisting throw NotImplementedException, and renaming a display name has no effect.
 */
using System;
using Avalon.Common.Collections;
using Avalon.DualWeather.Infrastructure.DTOs;

namespace Avalon.DualWeather.Model.Services
{
    public class LocationServiceDummy : ILocationService
    {
        public SaveableList<LocationDto> GetSavedLocations()
        {
            // Name is the value WeatherCache matches with ==, so matching is case-sensitive and
            // "paris" and "Paris" would be separate cache entries.
            var cities = new SaveableList<LocationDto>();

            cities.Add(new LocationDto { DisplayName = "London, United Kingdom", Name = "London" });
            cities.Add(new LocationDto { DisplayName = "Chicago, United States of America", Name = "Chicago" });
            cities.Add(new LocationDto { DisplayName = "Paris, France", Name = "paris" });
            cities.Add(new LocationDto { DisplayName = "Kiev, Ukraine", Name = "kiev" });
            cities.Add(new LocationDto { DisplayName = "Bristol, United Kingdom", Name = "bristol" });
            cities.Add(new LocationDto { DisplayName = "Cairo, Egypt", Name = "cairo" });
            cities.Add(new LocationDto { DisplayName = "Hong Kong", Name = "hong kong" });
            cities.Add(new LocationDto { DisplayName = "Prague, Czech Republic", Name = "prague" });
            cities.Add(new LocationDto { DisplayName = "Delhi, India", Name = "delhi" });
            cities.Add(new LocationDto { DisplayName = "Rome, Italy", Name = "rome" });

            return cities;
        }

        public void PersistLocationsToIsolatedStorage()
        {
            throw new NotImplementedException();
        }

        public void SaveLocation(LocationDto location)
        {
            throw new NotImplementedException();
        }

        public void UnsaveLocation(string location)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns at once without touching any list.
        /// </summary>
        public void UpdateLocationDisplayName(string name, string newDisplayName)
        {
        }
    }
}
