using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using Avalon.Common.Utilities;
using Avalon.DualWeather.Controls;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Model;
using Avalon.DualWeather.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace Avalon.DualWeather.Tests
{
    /// <summary>The app as the phone stand-in runs it, with the weather feed replacement answering it.</summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the feed is listening and the
        /// service URL points at it before storage is wiped.
        /// </summary>
        private readonly Feed _feed = new Feed();
        private readonly StringWriter _screen = new StringWriter();
        private readonly StringWriter _console = new StringWriter();
        /// <summary>
        /// Read when the instance is built, before the constructor redirects Console, so Dispose
        /// can put the real writer back.
        /// </summary>
        private readonly TextWriter _previousConsole = Console.Out;
        /// <summary>
        /// Set by Start; Type and Screen use it, so every test calls Start first.
        /// </summary>
        private Phone.Phone _phone;

        public AppTests()
        {
            Storage.Wipe();
            WeatherCache.AllCaches = null;
            Console.SetOut(_console);
        }

        public void Dispose()
        {
            Console.SetOut(_previousConsole);
            // A test can switch the network off with the "network off" command; resetting the
            // static interface type keeps the next test online.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            _feed.Dispose();
        }

        private string Start(string launchUri = null)
        {
            // Each Start makes a new Phone without wiping storage, so a second Start in one test
            // acts as a restart that reads back what the app saved.
            _phone = new Phone.Phone(_screen);
            _phone.Start(launchUri);
            return Screen();
        }

        private string Type(string line)
        {
            _phone.Input(line);
            return Screen();
        }

        private string Screen()
        {
            var text = _screen.ToString();
            // Clearing the builder makes each returned text hold only what appeared since the
            // previous Start or Type.
            _screen.GetStringBuilder().Clear();
            // The screen text is the assertion message, so a crash reports what the app showed
            // last.
            Assert.False(_phone.Crashed, text);
            return text;
        }

        private static string ReadFile(string name)
        {
            // Opening with FileMode.Open throws if the app has not written the file, so a missing
            // save fails the test here.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile(name, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void FirstStartAsksAboutAnalyticsOnce()
        {
            Assert.Contains("[Analytics Service] Do you mind", Start());
            // "cancel" declines analytics, which stores false, and the app moves on to the
            // location prompt.
            Assert.Contains("[Location] Enter a city name or postal code.", Type("cancel"));
            Assert.False(App.CurrentApp.Settings.UseAnalyticsServiceSetting);
            Type("exit");

            // No Wipe comes before this Start, so the stored answer is found and the question is
            // skipped.
            var screen = Start();
            Assert.DoesNotContain("[Analytics Service]", screen);
            Assert.Contains("[Location]", screen);
        }

        [Fact]
        public void TypedPlacesShowTheFeedsWeatherAndSurviveARestart()
        {
            Start();
            // "ok" accepts analytics; "ok London" then answers the location prompt with that text.
            Type("ok");
            Assert.True(App.CurrentApp.Settings.UseAnalyticsServiceSetting);
            var screen = Type("ok London");
            Assert.Contains("Pivot: *London, UK" + Environment.NewLine, screen);
            Assert.Matches(@"Now: -?\d+°F -?\d+°C  \w", screen);
            Assert.Matches(@"Local time: \d\d:\d\d", screen);
            // The feed replacement gives each place fixed humidity and wind but temperatures that
            // change with the day and hour. So these two are matched literally and the
            // temperatures only by pattern.
            Assert.Contains("Humidity: 81%", screen);
            Assert.Contains("Wind: SW", screen);
            Assert.Contains("Tomorrow: ", screen);
            Assert.Contains(DateTime.Now.AddDays(2).DayOfWeek + ": ", screen);
            Assert.Matches(@"High -?\d+°F -?\d+°C  Low -?\d+°F -?\d+°C", screen);
            Type("add");
            // The feed matches a query against a place's postal code as well as its name, so 60601
            // finds Chicago.
            Assert.Contains("Pivot: London, UK | *Chicago, USA", Type("ok 60601"));
            Type("add");
            // Adding a place that is already saved selects the existing entry rather than adding a
            // third one.
            Assert.Contains("Pivot: *London, UK | Chicago, USA", Type("ok London"));
            Type("exit");

            // With the feed stopped and the in-memory cache dropped, the weather shown after the
            // restart can only come from what was saved to storage.
            _feed.Dispose();
            WeatherCache.AllCaches = null;
            screen = Start();
            Assert.Contains("Pivot: *London, UK | Chicago, USA", screen);
            Assert.Contains("Humidity: 81%", screen);
        }

        [Fact]
        public void UnknownPlaceWarnsAndGoesEachTime()
        {
            Start();
            Type("cancel");
            Assert.Contains("[Warning] atlantis is not recognized as a city or valid zip code. Sorry.", Type("ok atlantis"));
            // Dismissing the warning leaves no item for the unknown place; with nothing saved,
            // remove is disabled.
            var screen = Type("ok");
            Assert.DoesNotContain("atlantis", screen);
            Assert.Contains("App bar: remove (/icons/appbar.delete.rest.png) disabled", screen);
            Type("add");
            // Asking again warns again, so the failed lookup is not remembered.
            Assert.Contains("[Warning]", Type("ok atlantis"));
        }

        [Fact]
        public void NoNetworkWarnsOnceAndClearsLoading()
        {
            Start();
            Type("cancel");
            Type("network off");
            Assert.Contains("[Network] Sorry, looks like you are not connected", Type("ok Paris"));
            Type("ok");
            Type("add");
            // A second lookup while offline shows no second network warning and no loading text in
            // the tray. The pivot lists both places by their typed names.
            var screen = Type("ok Cairo");
            Assert.DoesNotContain("[Network]", screen);
            Assert.DoesNotContain("Tray:", screen);
            Assert.Contains("Pivot: Paris | *Cairo", screen);
        }

        [Fact]
        public void FeedFailureOffersTheErrorEmailAndIsTracked()
        {
            // FreePort releases its port, so nothing listens at this URL and the request is
            // refused. This replaces the URL the field's Feed set.
            Constants.WeatherServiceUrl = $"http://127.0.0.1:{Feed.FreePort()}/feed/weather.ashx";
            Start();
            Type("ok");
            Assert.Contains("[Uh oh...] Oh man. Something bad happened.", Type("ok Rome"));
            Type("ok");
            // ForceSync uploads at once, so the crash event is on the console before it is read.
            App.CurrentApp.Monitor.ForceSync();
            GlobalLoading.Instance.RemoveLoadingToken("Rome");
            var console = _console.ToString();
            Assert.Contains("[e-mail] To: errors@example.com" + Environment.NewLine + "Subject: Dual Weather: Something Bad Happened!", console);
            // The exception's message, "Connection refused", is carried as the crash description.
            Assert.Matches(@"\] Crash \{Description = Connection refused", console);
        }

        [Fact]
        public void PinFollowsTheCurrentPlaceAndRemoveTakesItsTile()
        {
            Start();
            Type("cancel");
            Type("ok London");
            Type("add");
            Type("ok Paris");
            // Pinning prints the new tile for the selected place and swaps the button to the unpin
            // icon; the background task is registered as well.
            var screen = Type("pin");
            Assert.Matches(@"Tile: /MainPage\.xaml\?Location=Paris ""Paris, France"" back: ""-?\d+°F -?\d+°C  \w", screen);
            Assert.Contains(@"pin (\icons\appbar.unpin.rest.png)", screen);
            Assert.NotNull(ScheduledActionService.Find(Constants.BackgroundTaskName));
            // Selecting London, which is not pinned, shows the pin icon again; selecting Paris
            // brings back unpin.
            Assert.Contains(@"pin (\icons\appbar.pin.rest.png)", Type("swipe 0"));
            Assert.Contains(@"pin (\icons\appbar.unpin.rest.png)", Type("swipe 1"));
            // Pinning an already pinned place unpins it, so no tile line is printed.
            screen = Type("pin");
            Assert.DoesNotContain("Tile:", screen);
            Type("swipe 0");
            Type("pin");

            Type("add");
            Assert.Contains("[Warning] Lon is not recognized", Type("ok Lon"));
            Assert.Contains("Tile: /MainPage.xaml?Location=London ", Type("ok"));
            Type("swipe 0");
            // Removing the selected London leaves Paris as the only and selected item, and the
            // restart shows London stayed gone.
            screen = Type("remove");
            Assert.Contains("Pivot: *Paris, France" + Environment.NewLine, screen);
            Assert.DoesNotContain("London", screen);
            Type("exit");
            Assert.DoesNotContain("London", Start());
        }

        [Fact]
        public void LaunchUriSelectsItsPlace()
        {
            Start();
            Type("cancel");
            Type("ok London");
            Type("add");
            Type("ok Paris");
            Type("exit");
            // The launch URI's Location parameter selects London on start, although Paris was the
            // last place added.
            Assert.Contains("Pivot: *London, UK | Paris, France", Start("/MainPage.xaml?Location=London"));
        }

        [Fact]
        public void SettingsShowTheVersionAndStoreTheCheckBox()
        {
            Start();
            Type("cancel");
            // The first cancel declines analytics and the second closes the location prompt, so
            // the checkbox starts unchecked.
            Type("cancel");
            var screen = Type("settings");
            Assert.Contains("[Settings] Version 1.0.0.0", screen);
            Assert.Contains("We do not send your location", screen);
            // Typing a control's label activates it; here that ticks the checkbox and stores true.
            Assert.Contains("[x] Send anonymous usage data", Type("Send anonymous usage data"));
            Assert.True(App.CurrentApp.Settings.UseAnalyticsServiceSetting);
            Type("Rate and review");
            Type("Rate and review");
            // Two presses of the rate button give a single marketplace line on the console.
            Assert.Single(Regex.Matches(_console.ToString(), @"\[marketplace\]"));
            Assert.Contains("Menu: settings", Type("ok"));
        }

        [Fact]
        public void LifecycleSavesPlacesAndTimesTheSession()
        {
            Start();
            Type("ok");
            Type("ok London");
            // Deactivating saves the places; ReadFile shows Locations.txt already holds London.
            Type("deactivate");
            Assert.Contains("Name=\"London\"", ReadFile("Locations.txt"));
            Type("activate");
            App.CurrentApp.Monitor.ForceSync();
            // The session, timed from activation to the forced sync, is under ten seconds, hence
            // the "00:00:0" prefix.
            Assert.Matches(@"\] Session Length \{Total Minutes = 00:00:0", _console.ToString());
            Type("add");
            Type("ok Paris");
            Type("exit");
            // Exiting saves again, now with Paris included.
            Assert.Contains("Name=\"Paris\"", ReadFile("Locations.txt"));
        }

        [Fact]
        public void GlobalLoadingCountsItsTokensInTheTray()
        {
            Start();
            Type("cancel");
            // The tray's progress indicator belongs to the page shown in the root frame.
            var tray = SystemTray.GetProgressIndicator((DependencyObject)((PhoneApplicationFrame)Application.Current.RootVisual).Content);
            // One token shows its own name; two show a count; removing both empties the text and
            // stops the indeterminate bar.
            GlobalLoading.Instance.AddLoadingToken("feed");
            Assert.Equal("Loading feed...", tray.Text);
            GlobalLoading.Instance.AddLoadingToken("news");
            Assert.Equal("Loading 2 locations...", tray.Text);
            GlobalLoading.Instance.RemoveLoadingToken("feed");
            GlobalLoading.Instance.RemoveLoadingToken("news");
            Assert.Equal("", tray.Text);
            Assert.False(tray.IsIndeterminate);
        }
    
        [Fact]
        public void NavigationServiceExtensionsRecordEachNavigation()
        {
            Start();
            Type("cancel");
            Type("cancel");
            // The Navigate extension takes parameters after the URI, which the other extensions
            // below read back.
            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            ((PhoneApplicationPage)frame.Content).NavigationService.Navigate("/MainPage.xaml", "a", 1);
            var service = ((PhoneApplicationPage)frame.Content).NavigationService;
            Assert.Equal(new object[] { "a", 1 }, service.GetLastPassedNavigationParameters());
            Assert.Equal("/MainPage.xaml", service.GetLastLocationUri().OriginalString);
            Assert.Equal(NavigationDirection.Forward, service.GetLastNavigationDirection());
            Assert.Equal(NavigationType.Navigation, service.GetLastNavigationType());
            Assert.True(service.CanGoBack);
            // Going back to the last page leaves nothing further back on the stack.
            service.GoBackToLastPage();
            Assert.Equal(NavigationDirection.Back, service.GetLastNavigationDirection());
            Assert.False(service.CanGoBack);
        }

        [Fact]
        public void ForecastTemplateSelectorPicksTheTemplateByViewModel()
        {
            // The selector is built directly, without the phone; it chooses between the two
            // resource keys by the type of its Content.
            var selector = new ForecastTemplateSelector();
            var current = new DataTemplate();
            var forecast = new DataTemplate();
            selector.Resources["CurrentWeatherTemplate"] = current;
            selector.Resources["ForecastTemplate"] = forecast;
            selector.Content = new ForecastViewModel("Tomorrow", "41", "5", "50", "10", "Cloudy");
            Assert.Same(forecast, selector.ContentTemplate);
            selector.Content = new CurrentWeatherViewModel("Sunny", "72", "22", "50", "10", "75", "24", "40", "SW", "10:30 AM", "2026-12-14 10:30 AM");
            Assert.Same(current, selector.ContentTemplate);
            // Content of any other type gets the current-weather template.
            selector.Content = "other";
            Assert.Same(current, selector.ContentTemplate);
        }
    }
}
