using System.IO.IsolatedStorage;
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
}
