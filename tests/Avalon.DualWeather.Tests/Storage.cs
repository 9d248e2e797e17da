using System;
using System.IO;
using System.IO.IsolatedStorage;
using Avalon.Common.Analytics;
using Avalon.Common.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Avalon.DualWeather.Tests
{
    /// <summary>Empties this process's isolated storage and settings, as a fresh install of the app would be.</summary>
    public static class Storage
    {
        public static void Wipe()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var file in store.GetFileNames()) store.DeleteFile(file);
            }
            Cache.Clear();
        }
    }

    /// <summary>What a started AnalyticsMonitor uploads (the analytics stand-in prints it) after the given tracking.</summary>
    public static class Analytics
    {
        public static string Uploaded(Action<AnalyticsMonitor> track)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                var monitor = new AnalyticsMonitor(new AnalyticsMonitorSettings("key"));
                monitor.Start();
                track(monitor);
                monitor.ForceSync();
                return output.ToString();
            }
            finally
            {
                Console.SetOut(previous);
            }
        }
    }
}
