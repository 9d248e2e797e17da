/*
 * Represents one saved location on the pivot. Construction registers a loading token under the
 * search term and starts a weather fetch. OnWeatherReady later replaces the forecast list, sets
 * the display name and releases the token on the UI dispatcher. The display name starts as the
 * search term and, once weather arrives, is written back through the location service so the saved
 * entry shows the resolved name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalon.Common.Utilities;
using Avalon.Common.ViewModels;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.Model.Services;

namespace Avalon.DualWeather.ViewModels
{
    public class LocationWithForecastsViewModel : ViewModelBase
    {
        #region Readonly & Static Fields

        private readonly ILocationService _locationService;
        private readonly IWeatherService _weatherService;
        private string _displayName;

        #endregion

        public LocationWithForecastsViewModel(string searchTerm, IWeatherService weatherService, ILocationService locationService)
        {
            this.SearchTerm = searchTerm;
            this.DisplayName = searchTerm;
            _weatherService = weatherService;
            _locationService = locationService;

            this.Forecasts = new ObservableCollection<IWeatherViewModel>();

            if (IsInDesignMode)
            {
                Forecasts.Add(new CurrentWeatherViewModel("Patchy Cloudy", "60", "10", "30", "-1", "50", "10", "100", "Wind: 10 Knots", "8:30", "4:30"));
                Forecasts.Add(new ForecastViewModel("Mon", "30", "-1", "50", "10", "Kinda Sunny"));
                Forecasts.Add(new ForecastViewModel("Tues", "9", "-35", "50", "10", "Kinda Sunny"));
                Forecasts.Add(new ForecastViewModel("Wed", "30", "-1", "50", "10", "Kinda Sunny"));
                DisplayName = "Chicago, USA";
            }

            // The loading token is keyed by search term and removed in OnWeatherReady. It is added
            // first, as a fetch with no network removes it at once. If the fetch never calls back,
            // the token is never removed.
            GlobalLoading.Instance.AddLoadingToken(searchTerm);
            _weatherService.GetWeather(searchTerm, OnWeatherReady);
        }

        #region Properties

        public CurrentWeatherViewModel CurrentWeather
        {
            // The current-conditions item is found by type; SingleOrDefault returns null before
            // the first weather arrives and throws if the list ever holds two
            // CurrentWeatherViewModels.
            get { return this.Forecasts.SingleOrDefault(f => f is CurrentWeatherViewModel) as CurrentWeatherViewModel; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            private set
            {
                // Skipping equal values avoids raising PropertyChanged when the name has not
                // changed.
                if (_displayName != value)
                {
                    _displayName = value;
                    this.RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        public ObservableCollection<IWeatherViewModel> Forecasts { get; private set; }

        public string SearchTerm { get; private set; }

        #endregion

        #region Local Methods

        public void OnWeatherReady(WeatherReadyEvent e)
        {
            var postData = new Dictionary<string, string>()
            {
                { "Search name", e.Location.Name },
                { "Display name", e.Location.DisplayName }
            };
            // Tracking happens outside the dispatcher call; only the collection and name changes
            // below are queued to the UI dispatcher, where bound collections must be changed.
            App.CurrentApp.Monitor.TrackEvent("Weather Ready", postData);

            ViewModelBase.CurrentDispatcher.BeginInvoke(() =>
            {
                // Clearing first makes each weather result replace the list rather than add to it.
                this.Forecasts.Clear();

                foreach (var forecast in e.Forecasts)
                {
                    // A DTO type the factory does not recognise yields null, which is still added
                    // to the list.
                    this.Forecasts.Add(WeatherViewModelFactory.CreateViewModel(forecast));
                }

                // E.g. "London, United Kingdom" becomes "London, UK".
                this.DisplayName = Utils.ReplaceCountryNameWithCode(e.Location.DisplayName);

                this.UpdateSavedLocationNameIfNecessary();

                GlobalLoading.Instance.RemoveLoadingToken(this.SearchTerm);
            });

        }

        private void UpdateSavedLocationNameIfNecessary()
        {
            // Keyed by the unchanged search term, so the saved entry keeps its search term and
            // only its display name is updated.
            _locationService.UpdateLocationDisplayName(this.SearchTerm, this.DisplayName);
        }

        #endregion
    }
}
