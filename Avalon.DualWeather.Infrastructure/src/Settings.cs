/*
 * Keeps user settings: two boolean flags stored in Cache that take a default on first read, and a
 * saved-locations list held as XML in an isolated storage file. Reading Locations either moves a
 * non-empty list found in Cache into a SaveableList and writes it to the file, or loads the list
 * from the file once and reuses it. Each list's Saved event rewrites the whole file. Read and
 * write failures are published through the event aggregator as SomethingBadHappenedEvent instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;
using Avalon.Common.Collections;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Microsoft.Practices.Prism.Events;

namespace Avalon.DualWeather.Infrastructure
{
    public class Settings
    {
        private const string DisplayNameKey = "DisplayName";
        private const string NameKey = "Name";
        /// <summary>
        /// The file holds XML despite its extension; GetLocationsFromIsolatedStorage and
        /// SaveLocationsToIsolatedStorage must agree on its layout.
        /// </summary>
        private const string _locationsFileName = "Locations.txt";

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until Locations is first read, then reused by later reads.
        /// </summary>
        private SaveableList<LocationDto> _locations;

        public Settings(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool IsFirstTimeSetting
        {
            get
            {
                // The first read stores true, so the flag reads as true until something sets it.
                if (!Cache.Contains(Constants.FirstTimeKey)) Cache.Add(Constants.FirstTimeKey, true);

                return (bool)Cache.Get(Constants.FirstTimeKey);
            }
            set { Cache.Add(Constants.FirstTimeKey, value); }
        }

        public SaveableList<LocationDto> Locations
        {
            get
            {                
                // A non-empty list under LocationsKey is copied into a new SaveableList and
                // removed from Cache, so this move happens once and the file becomes the only
                // store.
                if (Cache.Contains(Constants.LocationsKey))
                {
                    // The as cast yields null for an entry of another type, so such an entry stays
                    // in Cache and is ignored.
                    var locations = Cache.Get(Constants.LocationsKey) as List<LocationDto>;

                    if (locations != null && locations.Count > 0)
                    {                        
                        _locations = new SaveableList<LocationDto>();

                        foreach (var locationDto in locations)
                        {
                            _locations.Add(locationDto);
                        }

                        Cache.Remove(Constants.LocationsKey);
                        // The handler is attached before Save() is called so that a Saved raised
                        // by that call writes the list to the file; the lambda reads the
                        // _locations field when it fires, not the list it was attached to.
                        _locations.Saved += (s, e) => SaveLocationsToIsolatedStorage(_locations);
                        _locations.Save();
                    }
                }

                // The file is loaded only while no list is held, so later reads return the same
                // instance and its handler is attached once.
                if (_locations == null)
                {
                    _locations = GetLocationsFromIsolatedStorage();
                    _locations.Saved += (s, e) => SaveLocationsToIsolatedStorage(_locations);
                }

                return _locations;
            }
        }

        public bool UseAnalyticsServiceSetting
        {
            get
            {
                // The first read stores false, so the flag reads as off until something sets it.
                if (!Cache.Contains(Constants.UseAnalyticsKey)) Cache.Add(Constants.UseAnalyticsKey, false);

                return (bool)Cache.Get(Constants.UseAnalyticsKey);
            }
            set { Cache.Add(Constants.UseAnalyticsKey, value); }
        }

        private SaveableList<LocationDto> GetLocationsFromIsolatedStorage()
        {
            try
            {
                var storageFile = IsolatedStorageFile.GetUserStoreForApplication();
                var locations = new SaveableList<LocationDto>();

                // OpenOrCreate creates an empty file on first run, so ReadToEnd returns "" and an
                // empty list comes back.
                using (var storageStream = new IsolatedStorageFileStream(_locationsFileName, FileMode.OpenOrCreate, storageFile))
                using (var storageRead = new StreamReader(storageStream))
                {
                    var xml = storageRead.ReadToEnd();

                    if (!string.IsNullOrEmpty(xml))
                    {
                        var document = XElement.Parse(xml);

                        // Only direct Location children of the root are read; for example,
                        // <Locations><Location DisplayName="Paris, France" Name="paris"
                        // /></Locations> gives one LocationDto. A missing attribute makes .Value
                        // throw, which falls to the catch and yields an empty list.
                        locations.AddRange(document.Elements("Location").Select(x => new LocationDto
                        {
                            DisplayName = x.Attribute(DisplayNameKey).Value,
                            Name = x.Attribute(NameKey).Value
                        }));
                    }
                }

                return locations;
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new SomethingBadHappenedEvent
                {
                    ErrorMessage = "Isolated Storage Reading Error",
                    Exception = ex
                });
            }

            // Reached only after a caught error, so callers get an empty list and never null.
            return new SaveableList<LocationDto>();
        }

        private void SaveLocationsToIsolatedStorage(IEnumerable<LocationDto> locations)
        {
            try
            {
                var storageFile = IsolatedStorageFile.GetUserStoreForApplication();

                // FileMode.Create truncates the file, so each save writes the full list rather
                // than appending to it.
                using (var storageStream = new IsolatedStorageFileStream(_locationsFileName, FileMode.Create, storageFile))
                using (var storageWrite = new StreamWriter(storageStream))
                {
                    var doc = new XElement("Locations");

                    foreach (var locationDto in locations)
                    {
                        // A null DisplayName or Name makes XAttribute throw; the file is already
                        // truncated by then, so it is left empty and the error is published.
                        doc.Add(new XElement("Location", new XAttribute(DisplayNameKey, locationDto.DisplayName), new XAttribute(NameKey, locationDto.Name)));
                    }

                    // Writes a Locations root with Location children, the same layout that
                    // GetLocationsFromIsolatedStorage parses.
                    doc.Save(storageWrite);
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new SomethingBadHappenedEvent
                {
                    ErrorMessage = "Isolated Storage Writing Error",
                    Exception = ex
                });
            }
        }
    }
}
