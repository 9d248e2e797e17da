/*
 * Holds the saved places shown in the main pivot and keeps them in step with the location service,
 * secondary tiles and analytics. RetrieveSavedForecasts fills the list from storage, SaveLocation
 * adds and stores a place, and UnsaveLocation removes it from storage, the list and any pinned
 * tile. LocationNotFoundEvent and NetworkNotFoundEvent from the shared aggregator clear the
 * matching loading token and warn the user, and a place that cannot be found is also unsaved.
 * Places are matched by SearchTerm, and the lookups use Single, so each term must appear once in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Avalon.Common.Utilities;
using Avalon.Common.ViewModels;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.Model.Services;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using ExtensionMethods = Avalon.Common.Utilities.ExtensionMethods;

namespace Avalon.DualWeather.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private readonly ILocationService _locationService;
        private LocationWithForecastsViewModel _currentLocation;
        private int _selectedPivotIndex;
        /// <summary>
        /// Set after the first network warning, so the prompt shows once per instance; the locator
        /// binds this class as a singleton.
        /// </summary>
        private bool _messageShown;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private bool _isInputPanelVisible = true;

        public MainViewModel(ILocationService locationService)
        {
            LocationsWithForecasts = new ObservableCollection<LocationWithForecastsViewModel>();
            // Any add or remove raises the change notification for UpperBoundOfSlider.
            LocationsWithForecasts.CollectionChanged += (sender, args) =>
            {
                RaisePropertyChanged(() => UpperBoundOfSlider);
            };

            App.CurrentApp.EventAggregator.Subscribe<LocationNotFoundEvent>(OnLocationNotFound);
            App.CurrentApp.EventAggregator.Subscribe<NetworkNotFoundEvent>(OnNetworkNotFound);

            // Designer preview data: four view models for the same search term.
            if (IsInDesignMode)
            {
                for (var i = 0; i < 4; i++)
                {
                    LocationsWithForecasts.Add(App.CurrentApp.ViewModelLocator.CreateOrGetLocationWithForecastsViewModel("chicago"));    
                }
            }

            _locationService = locationService;
        }

        public LocationWithForecastsViewModel CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                if (_currentLocation != value)
                {
                    _currentLocation = value;
                    RaisePropertyChanged(() => CurrentLocation);
                }
            }
        }

        public bool IsInputPanelVisible
        {
            get { return _isInputPanelVisible; }
            set
            {
                if (_isInputPanelVisible != value)
                {
                    _isInputPanelVisible = value;
                    RaisePropertyChanged(() => IsInputPanelVisible);
                }
            }
        }

        public bool IsTestMode { get { return false; } }

        public ObservableCollection<LocationWithForecastsViewModel> LocationsWithForecasts
        {
            get; 
            private set;
        }

        public int SelectedPivotIndex
        {
            get { return _selectedPivotIndex; }
            set
            {
                if (_selectedPivotIndex != value)
                {
                    _selectedPivotIndex = value;
                    RaisePropertyChanged(() => SelectedPivotIndex);
                }
            }
        }

        /// <summary>
        /// This is the highest valid slider index: three places give 2, and an empty list gives 0,
        /// the same as one place, so the maximum is never negative.
        /// </summary>
        public int UpperBoundOfSlider
        {
            get
            {
                return LocationsWithForecasts.Count >= 1 ? LocationsWithForecasts.Count - 1 : 0;
            }
        }

        /// <summary>
        /// The term must be in LocationsWithForecasts, because UnsaveLocation finds it with Single.
        /// </summary>
        public void OnLocationNotFound(LocationNotFoundEvent obj)
        {
            GlobalLoading.Instance.RemoveLoadingToken(obj.SearchTerm);
            App.ShowMessagePrompt("Warning", obj.ErrorMessage);
            UnsaveLocation(obj.SearchTerm);
        }

        public void OnNetworkNotFound(NetworkNotFoundEvent e)
        {
            if (!_messageShown)
            {
                App.ShowMessagePrompt("Network", "Sorry, looks like you are not connected to the internet. Try again later.");
                _messageShown = true;
            }
            // The token is cleared on every network failure, even when the prompt is no longer
            // shown.
            GlobalLoading.Instance.RemoveLoadingToken(e.SearchTerm);
        }

        public void SaveLocation(LocationDto location)
        {
            // Logs the time since app start from the shared stopwatch, together with both names.
            App.CurrentApp.Monitor.TrackEvent("Location Searched", new Dictionary<string, string>{{"Elapsed Time", App.CurrentApp.Stopwatch.Elapsed.ToString()}, {"Location Search Name", location.Name}, {"Location Display Name", location.DisplayName}});
            // A place that is already saved is selected, not added a second time.
            if (LocationsWithForecasts.Any(l => l.SearchTerm == location.Name))
            {
                SetPivot(location.Name);
                return;
            }
            // Add before SetPivot, because the pivot index is looked up in this list.
            LocationsWithForecasts.Add(App.CurrentApp.ViewModelLocator.CreateOrGetLocationWithForecastsViewModel(location.Name));
            SetPivot(location.Name);
            // Only DisplayName and Name are copied into the stored record.
            _locationService.SaveLocation(new LocationDto
            {
                DisplayName = location.DisplayName,
                Name = location.Name
            });
        }

        /// <summary>
        /// Adds to the list without clearing it, so it should run while the list is empty, or
        /// entries repeat. A null result from the service adds nothing.
        /// </summary>
        public void RetrieveSavedForecasts()
        {
            var locations = _locationService.GetSavedLocations();
            if (locations != null)
            {
                foreach (var location in locations)
                {
                    LocationsWithForecasts.Add(App.CurrentApp.ViewModelLocator.CreateOrGetLocationWithForecastsViewModel(location.Name));
                }
            }
        }

        /// <summary>
        /// Selects the index of the one place whose SearchTerm matches, and Single throws when none
        /// or several match. For a list a, b, c and the term b, SelectedPivotIndex becomes 1.
        /// </summary>
        public void SetPivot(string searchTerm)
        {
            SelectedPivotIndex = string.IsNullOrEmpty(searchTerm) && LocationsWithForecasts.Any(l => l.SearchTerm == searchTerm) ? 0 : LocationsWithForecasts.IndexOf(LocationsWithForecasts.Single(l => l.SearchTerm == searchTerm));
        }

        public override string ToString()
        {
            return "MainViewModel";
        }

        /// <summary>
        /// CurrentLocation must be set.
        /// </summary>
        public void UnsaveLocation()
        {
            UnsaveLocation(CurrentLocation.SearchTerm);
        }

        public void UnsaveLocation(string searchTerm)
        {
            // The storage removal goes through DispatcherHelper and is not run inline, while the
            // tile and list updates below happen now.
            DispatcherHelper.RunDelayedOnUIThread(() => _locationService.UnsaveLocation(searchTerm));

            var thisTile = Utils.FindSecondaryTile(searchTerm);
            if (thisTile != null)
            {
                this.UnpinTile(thisTile);
            }

            // Runs after the storage and tile steps; Single throws unless exactly one entry has
            // this term.
            LocationsWithForecasts.Remove(LocationsWithForecasts.Single(s => s.SearchTerm == searchTerm));
            App.CurrentApp.Monitor.TrackEvent($"{Constants.AnalyticsFavoriteLocationsEventKey} Removed", Constants.AnalyticsLocationKey, searchTerm);
        }

        /// <summary>
        /// Toggles the pin for the current place: with no tile it pins one, and with a tile it
        /// removes it. Does nothing when no place is current.
        /// </summary>
        public void UpdatePin()
        {
            if (CurrentLocation == null) 
                return;

            var thisTile = Utils.FindSecondaryTile(CurrentLocation.SearchTerm);
            if (thisTile == null)
            {
                this.PinTile();
            }
            else
            {
                this.UnpinTile(thisTile);
            }
        }

        #region PRIVATE ##################################################################################################

        /// <summary>
        /// The tile text comes from current weather when present, otherwise from the first forecast
        /// if it is a ForecastViewModel, otherwise it stays empty. Either source fills
        /// SecondaryTileTemplate with a Fahrenheit value, a Celsius value and a condition.
        /// </summary>
        private void PinTile()
        {
            var secondaryTileText = string.Empty;

            if (CurrentLocation.CurrentWeather != null)
            {
                var current = CurrentLocation.CurrentWeather;
                secondaryTileText = string.Format(Constants.SecondaryTileTemplate, current.CurrentTempFarenheit, current.CurrentTempCelsius, current.Condition);
            }
            else
            {
                var forecast = CurrentLocation.Forecasts.FirstOrDefault() as ForecastViewModel;
                if (forecast != null)
                {
                    secondaryTileText = string.Format(Constants.SecondaryTileTemplate, forecast.HighFarenheit, forecast.HighCelsius, forecast.Condition);
                }
            }

            Utils.CreateSecondaryTile(secondaryTileText, CurrentLocation.SearchTerm, CurrentLocation.DisplayName);
            // Counted after creation, so the total includes the new tile.
            App.CurrentApp.Monitor.TrackEvent($"{Constants.AnalyticsSecondaryTileKey} Created", new Dictionary<string, string>
            {
                {Constants.AnalyticsLocationKey, CurrentLocation.DisplayName},
                {Constants.AnalyticsTotalKey, ShellTile.ActiveTiles.Count().ToString()}
            });
        }

        /// <summary>
        /// Logs CurrentLocation's display name, so CurrentLocation must be set even when called
        /// from UnsaveLocation(string). The total is counted after the delete.
        /// </summary>
        private void UnpinTile(ShellTile tile)
        {
            tile.Delete();
            App.CurrentApp.Monitor.TrackEvent($"{Constants.AnalyticsSecondaryTileKey} Removed", new Dictionary<string, string>
            {
                { Constants.AnalyticsLocationKey, CurrentLocation.DisplayName },
                { Constants.AnalyticsTotalKey, ShellTile.ActiveTiles.Count().ToString() }
            });

        }

        #endregion
    }
}
