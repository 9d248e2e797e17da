using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Avalon.DualWeather.Infrastructure;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace Avalon.DualWeather
{
    public class Utils
    {
        /// <summary>
        /// Creates a pinned tile that opens MainPage with this location. It then re-registers the
        /// background agent so the tile's forecast keeps refreshing.
        /// </summary>
        public static void CreateSecondaryTile(string forecastString, string locationForSearch, string locationForDisplay)
        {
            var data = new StandardTileData()
                           {
                               Title = locationForDisplay,
                               BackgroundImage = new Uri("Background.png", UriKind.Relative),
                               Count = 0,
                               BackTitle = locationForDisplay,
                               BackBackgroundImage = null,
                               BackContent = forecastString
                           };

            ShellTile.Create(new Uri(String.Format("/MainPage.xaml?{0}={1}", Constants.LocationQueryString, locationForSearch), UriKind.Relative), data);

            RegisterPeriodicAgent();
        }

        /// <summary>
        /// The place's pinned tile, or null: the one whose URI ends with Location=<term>, since
        /// CreateSecondaryTile puts the location last.
        /// </summary>
        public static ShellTile FindSecondaryTile(string locationForSearch)
        {
            return ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString().EndsWith($"{Constants.LocationQueryString}={locationForSearch}"));
        }

        /// <summary>
        /// Shortens display names for narrow tiles and headers. The match is case-sensitive, so
        /// "United States of America" is left as it is.
        /// </summary>
        public static string ReplaceCountryNameWithCode(string displayName)
        {
            displayName = displayName.Replace("United Kingdom", "UK");
            displayName = displayName.Replace("United States Of America", "USA");
            return displayName;
        }

        private static void RegisterPeriodicAgent()
        {
            // Obtain a reference to an existing agent, if one exists.
            string taskName = Constants.BackgroundTaskName;
            // The agent is removed and added again. Add throws if a task with the same name
            // already exists, and re-adding also renews the task's expiry.
            var task = ScheduledActionService.Find(taskName);

            // If an existing agent is found, remove it.
            if (task != null)
            {
                ScheduledActionService.Remove(taskName);
            }

            // Create the desired agent.
            var periodicTask = new PeriodicTask(taskName)
                                   {Description = "This task is used to update the forecast on your live tiles."};

            // Register the agent with the phone operating system.
            ScheduledActionService.Add(periodicTask);
        }

        private void SaveImageAsJpeg(WriteableBitmap bitmap, string filename)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

            if (store.FileExists(filename))
                store.DeleteFile(filename);

            using (IsolatedStorageFileStream stream = store.CreateFile(filename))
            {
                // Saved as JPEG at quality 80; the 0 is the orientation argument.
                bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 80);

                stream.Flush();
                stream.Dispose();
            }
        }
    }
}
