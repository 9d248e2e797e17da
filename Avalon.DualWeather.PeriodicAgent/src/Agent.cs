using System;
using System.Linq;
using Avalon.Common;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.Model.Services;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Practices.Prism.Events;
using RestSharp;

namespace Avalon.DualWeather.PeriodicAgent
{
    public class Agent : ScheduledTaskAgentBase
    {
        private int _totalTilesCount = 0;
        private int _updatedTiles = 0;

        public override string AnalyticsProductKey
        {
            get { return Constants.AnalyticsProductKey; }
        }

        public override string AnalyticsProductKeyForDevelopment
        {
            get { return Constants.AnalyticsProductKeyForDevelopment; }
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            // Each entry is the text after the first '=' in the tile's navigation URI. It is used
            // as the location key for the weather request, so a URI with more parameters after it
            // would carry those into the key.
            var tileLocations = ShellTile.ActiveTiles.Where(t => t.NavigationUri.OriginalString.Contains(Constants.LocationQueryString))
                .Select(tile => tile.NavigationUri.OriginalString.Substring(tile.NavigationUri.OriginalString.IndexOf("=") + 1)).ToList();

            // With no matching tiles there is nothing to refresh, so the agent completes at once.
            if (tileLocations.Count == 0)
            {
                Done();
                return;
            }

            // The count is stored before any request starts, so every callback compares against
            // the full number of tiles.
            _totalTilesCount = tileLocations.Count;

            var eventAggregator = new EventAggregator();
            var weatherService = new WeatherService(eventAggregator, new RestClient());

            foreach (var tileLocation in tileLocations)
            {
                weatherService.GetWeather(tileLocation, UpdateTile);
            }
        }

        private void UpdateTile(WeatherReadyEvent e)
        {
            // The tile is found again by matching "key=name" against the location name in the
            // event.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains(
                    String.Format("{0}={1}", Constants.LocationQueryString, e.Location.Name)));

            var forecast = e.Forecasts.SingleOrDefault(f => f is CurrentWeatherDto) as CurrentWeatherDto;

            // A response with no current-conditions entry leaves the tile as it is, but still counts
            // toward completion.
            if (forecast != null)
            {
                string tileContent = String.Format(Constants.SecondaryTileTemplate, forecast.CurrentTempFarenheit, forecast.CurrentTempCelsius, forecast.Condition);

                tile.Update(new StandardTileData
                {
                    Title = e.Location.DisplayName,
                    BackgroundImage = new Uri("Background.png", UriKind.Relative),
                    Count = 0,
                    BackTitle = e.Location.DisplayName,
                    BackBackgroundImage = null,
                    BackContent = tileContent
                });
            }

            _updatedTiles++;

            // Done() is reached only once the counter equals the tile count. A fetch that never
            // calls back leaves the agent without a completion signal.
            if (_updatedTiles == _totalTilesCount)
            {
                Done();
            }
        }
    }
}
