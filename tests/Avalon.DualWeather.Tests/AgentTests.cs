using System;
using System.Collections.Generic;
using System.IO;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.DTOs;
using Avalon.DualWeather.Model;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace Avalon.DualWeather.Tests
{
    public class AgentTests
    {
        [Fact]
        public void AgentRefreshesEachPinnedTileFromTheFeedAndCompletes()
        {
            // Storage is emptied and the in-memory weather cache dropped so nothing stored by an
            // earlier test can feed the tiles.
            Storage.Wipe();
            WeatherCache.AllCaches = null;
            // The task is registered under the same name that is later looked up to read its
            // LastExitReason.
            ScheduledActionService.Add(new PeriodicTask(Constants.BackgroundTaskName) { Description = "tiles" });
            var output = new StringWriter();
            // The printed output is the failure message, so a failing run shows what the agent
            // wrote.
            Assert.True(new Phone.Phone(output).RunAgent(), output.ToString());

            foreach (var place in new[] { "London", "Paris", "Cairo" })
            {
                ShellTile.Create(new Uri("/MainPage.xaml?Location=" + place, UriKind.Relative), new StandardTileData { Title = place, BackContent = "old" });
            }
            // A stored answer without today's current conditions leaves Cairo's tile as it is.
            WeatherCache.Add(new List<IWeatherDto> { new ForecastDto("Tomorrow", "59", "15", "77", "25", "Sunny") }, new LocationDto { Name = "Cairo", DisplayName = "Cairo, Egypt" });

            // Constructing Feed starts the replacement server and points
            // Constants.WeatherServiceUrl at it; leaving the block closes its listener.
            using (new Feed())
            {
                Assert.True(new Phone.Phone(output).RunAgent(), output.ToString());
            }

            // The quoted title is what the agent writes back to the tile, not the "London" it was
            // pinned with.
            Assert.Matches(@"Tile: /MainPage\.xaml\?Location=London ""London, United Kingdom"" back: ""-?\d+°F -?\d+°C  \w", output.ToString());
            Assert.Matches(@"Tile: /MainPage\.xaml\?Location=Paris ""Paris, France"" back: ""-?\d+°F -?\d+°C  \w", output.ToString());
            Assert.Contains(@"Tile: /MainPage.xaml?Location=Cairo ""Cairo"" back: ""old""", output.ToString());
            // The cast assumes the action found under that name is a ScheduledTask.
            Assert.Equal(AgentExitReason.Completed, ((ScheduledTask)ScheduledActionService.Find(Constants.BackgroundTaskName)).LastExitReason);
        }
    }
}
