/*
 * Keeps key-value data in the application's IsolatedStorageSettings through one static instance,
 * so every caller shares the same store. Add, Remove and Clear write to storage at once when they
 * change something, while Save instead queues the write for a later UI-thread tick through
 * DispatcherHelper.
 */
#region

using System.IO.IsolatedStorage;

#endregion

namespace Avalon.Common.Utilities
{
    public static class Cache
    {
        private static readonly IsolatedStorageSettings _settings = IsolatedStorageSettings.ApplicationSettings;

        public static void Add(string key, object value)
        {
            // A null value is ignored, so Add never stores null or erases a key; Remove does that.
            if (value == null)
            {
                return;
            }

            var saveRequired = false;

            if (_settings.Contains(key))
            {

                // Both sides are typed object, so this compares references: Add("n", 5) twice
                // boxes 5 into two objects and saves again, while passing back the stored instance
                // skips the save.
                if (_settings[key] != value)
                {
                    _settings[key] = value;
                    saveRequired = true;
                }
            }
            else
            {
                _settings.Add(key, value);
                saveRequired = true;
            }

            if (saveRequired)
            {
                _settings.Save();
            }
        }

        /**
         * Clears all cached data 
         * DANGEROUS!!! Use only when you are aware of what you are doing
         */
        public static void Clear()
        {
            _settings.Clear();
            _settings.Save();
        }

        public static bool Contains(string key)
        {
            return _settings.Contains(key);
        }

        public static object Get(string key)
        {
            if (_settings.Contains(key))
            {
                return _settings[key];
            }
            return null;
        }

        public static void Remove(string key)
        {
            if (_settings.Contains(key))
            {
                _settings.Remove(key);
                _settings.Save();
            }
        }

        public static void Save()
        {
            DispatcherHelper.RunDelayedOnUIThread(_settings.Save);
        }
    }
}
