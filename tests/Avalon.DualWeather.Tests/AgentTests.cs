using System;
using System.IO;
using Avalon.DualWeather.Infrastructure;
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
            Storage.Wipe();
            WeatherCache.AllCaches = null;
            foreach (var place in new[] { "London", "Paris" })
            {
                ShellTile.Create(new Uri("/MainPage.xaml?Location=" + place, UriKind.Relative), new StandardTileData { Title = place, BackContent = "old" });
            }
            ScheduledActionService.Add(new PeriodicTask(Constants.BackgroundTaskName) { Description = "tiles" });
            var output = new StringWriter();

            using (new Feed())
            {
                Assert.True(new Phone.Phone(output).RunAgent(), output.ToString());
            }

            Assert.Matches(@"Tile: /MainPage\.xaml\?Location=London ""London, United Kingdom"" back: ""-?\d+°F -?\d+°C  \w", output.ToString());
            Assert.Matches(@"Tile: /MainPage\.xaml\?Location=Paris ""Paris, France"" back: ""-?\d+°F -?\d+°C  \w", output.ToString());
            Assert.Equal(AgentExitReason.Completed, ((ScheduledTask)ScheduledActionService.Find(Constants.BackgroundTaskName)).LastExitReason);
        }
    }
}
