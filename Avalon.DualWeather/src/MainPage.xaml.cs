/*
 * Drives the main weather pivot page: on first load it asks once for analytics consent, then loads
 * saved forecasts through MainViewModel, jumps to the location named in a secondary-tile URI, or
 * prompts for a location when none are saved. Pin and remove app-bar buttons act on the view
 * model's current location. Their enabled state and pin/unpin icon are recomputed whenever the
 * pivot selection changes or a pin is toggled. Analytics events carry the elapsed time of the app
 * stopwatch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Avalon.Common.Utilities;
using Avalon.Common.ViewModels;
using Avalon.DualWeather.Infrastructure;
using Avalon.DualWeather.Infrastructure.Events;
using Avalon.DualWeather.ViewModels;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Avalon.DualWeather
{
	public partial class MainPage : PhoneApplicationPage
    {
        private readonly ApplicationBarIconButton _btnPinLocation;
		private readonly ApplicationBarIconButton _btnRemove;
		private AboutPrompt _aboutPrompt;
		/// <summary>
		/// Location search term taken from the navigation URI; it stays null on a normal launch, so
		/// InitializeForecasts leaves the pivot where it is.
		/// </summary>
		private string _startingLocation;

		public MainPage()
		{
			InitializeComponent();
            this.Loaded += MainPage_Loaded;

		    // The buttons are taken by index, so the XAML button order must keep remove at
		    // position 0 and pin at position 2, or these casts pick the wrong buttons.
		    _btnRemove = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            _btnPinLocation = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
        }

        public MainViewModel ViewModel
        {
            // The handlers below use this without a null check, so they assume the page's
            // DataContext is a MainViewModel.
            get { return DataContext as MainViewModel; }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            try
            {
                // Secondary tiles open this page with ?<key>=<term> appended (see
                // Utils.CreateSecondaryTile), which is how a tile launch is told apart from a
                // normal one.
                if (e.Uri.OriginalString.Contains(Constants.LocationQueryString))
                {
                    // Takes everything after the first '=' and turns only %20 back into spaces;
                    // e.g. "/MainPage.xaml?<key>=New%20York" gives "New York", while other escapes
                    // stay encoded.
                    _startingLocation = e.Uri.OriginalString.Substring(e.Uri.OriginalString.IndexOf("=") + 1)
                                                  .Replace("%20", " ");
                }
            }
            catch (Exception ex)
            {
                // A parsing failure is reported through the event aggregator instead of stopping
                // navigation, and _startingLocation keeps its previous value.
                App.CurrentApp.EventAggregator.Publish(new SomethingBadHappenedEvent { ErrorMessage = "Navigation Issue", Exception = ex });
            }
        }

		private void MainPage_Loaded(object sender, RoutedEventArgs e)
		{
            // Consent is asked only while the first-time flag is set. The flag is cleared as soon
            // as the prompt is shown, not when it is answered, and forecast loading waits for
            // messagePrompt_Completed.
            if (App.CurrentApp.Settings.IsFirstTimeSetting)
            {
                var messagePrompt = new MessagePrompt
                                    {
                                        Title = "Analytics Service",
                                        Message = "Do you mind if we collect some totally anonymous data to help improve our app?",
                                        IsCancelVisible = true
                                    };
                messagePrompt.Completed += messagePrompt_Completed;
                messagePrompt.Show();

                App.CurrentApp.Settings.IsFirstTimeSetting = false;
            }
            else
            {
                InitializeForecasts();
            }
		}

        private void messagePrompt_Completed(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            // Only Ok turns analytics on and starts the stopwatch whose elapsed time later events
            // report; any other result still goes on to load forecasts.
            if (e.PopUpResult == PopUpResult.Ok)
            {
                App.CurrentApp.UseAnalyticsService = true;
                App.CurrentApp.Stopwatch.Start();
            }
            
            InitializeForecasts();
        }

        private void InitializeForecasts()
        {
		    // Saved locations are loaded before the count check, so an empty saved list is what
		    // leads to the location prompt.
		    ViewModel.RetrieveSavedForecasts();
            
            if (ViewModel.LocationsWithForecasts.Count > 0)
            {
                // this will be null if the app is being loaded normally (aka not via a secondary tile)
                if (!String.IsNullOrEmpty(_startingLocation))
                {
                    ViewModel.SetPivot(_startingLocation);
                }
            }
            else
            {
                ShowInputPanel();
            }
        }

        private void RefreshForecasts(PopUpResult popUpResult, Infrastructure.DTOs.LocationDto result)
        {
            // Cancel saves nothing; with no saved locations the page then stays empty until
            // btnNew_Click shows the prompt again.
            if (popUpResult == PopUpResult.Ok)
            {
                ViewModel.SaveLocation(result);
            }
        }

	    /// <summary>
	    /// The pin icon shows "unpin" when the place has a tile, found as MainViewModel.UpdatePin
	    /// finds it.
	    /// </summary>
	    private void SetAppBarIcons(string searchTerm, bool isEnabled)
        {
            // Both buttons follow isEnabled, so they are disabled whenever the pivot has no
            // current location.
            _btnRemove.IsEnabled = isEnabled;
            _btnPinLocation.IsEnabled = isEnabled;
            // set the appbar pin icon here since we want to compare this location with what is on the screen
            // and pivot change and page load are the two main ways to trigger this code
            _btnPinLocation.IconUri = new Uri(string.Format("\\icons\\appbar.{0}.rest.png",
                                                            Utils.FindSecondaryTile(searchTerm) != null
                                                                ? "unpin"
                                                                : "pin"), UriKind.Relative);
        }

        private void ShowInputPanel()
        {
            // Submitting on Enter lets the keyboard's enter key finish the prompt; its Completed
            // handler passes the result to RefreshForecasts.
            var inputPanel = new InputPrompt()
            {
                Title = "Location",
                Message = "Enter a city name or postal code.",
                IsAppBarVisible = false,
                IsSubmitOnEnterKey = true
            };

            inputPanel.Completed += InputPrompt_Completed;
            inputPanel.Show();
        }

        private void InputPrompt_Completed(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            // The raw typed text, e.g. "90210", is used as both Name and DisplayName of the new
            // location.
            RefreshForecasts(e.PopUpResult, new Infrastructure.DTOs.LocationDto { DisplayName = e.Result, Name = e.Result });
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            ShowInputPanel();
        }

		private void btnPinLocation_Click(object sender, EventArgs e)
        {
            ViewModel.UpdatePin();

            // Icons are recomputed after UpdatePin, so the pin/unpin icon reflects whatever tile
            // state UpdatePin leaves for the current search term.
            SetAppBarIcons(ViewModel.CurrentLocation.SearchTerm, true);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            ViewModel.UnsaveLocation();

            var postData = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "Elapsed Time", App.CurrentApp.Stopwatch.Elapsed.ToString() },
                { "Action", "Remove" }
            };
            App.CurrentApp.Monitor.TrackEvent("Favorites Pressed", postData);
        }


        private void itmSettings_Click(object sender, EventArgs e)
        {
            // A new SettingsControl is built on each open, so its one-shot review guard starts
            // fresh every time settings are shown.
            _aboutPrompt = new AboutPrompt
            {
                Title = "Settings",
                VersionNumber = Helpers.GetAppAttribute("Version"),
                Body = new SettingsControl()
            };
            _aboutPrompt.Show();

            App.CurrentApp.Monitor.TrackEvent("Settings Checked", "Elapsed Time", App.CurrentApp.Stopwatch.Elapsed.ToString());
        }
        
        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the last location goes, which leaves no current location.
            var currentLocation = e.AddedItems.Count > 0 ? e.AddedItems[0] as LocationWithForecastsViewModel : null;

            // handle case where currentLocation is not found in the pinned collection
            var searchTerm = currentLocation != null ? currentLocation.SearchTerm : "This will make sure it is not found!!";

            SetAppBarIcons(searchTerm, currentLocation != null);
        }
	}
}
