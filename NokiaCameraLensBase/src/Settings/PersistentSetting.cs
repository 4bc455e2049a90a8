/*
 * Caches one typed value kept in the isolated storage application settings under a fixed key. The
 * first read loads it, or stores the default when the key is missing. Later reads use the cache
 * until ForceRefresh clears the flag, and writes update both store and cache, then save.
 */
using System;
using System.IO.IsolatedStorage;
namespace Nokia.CameraLensBase.Settings
{
    /// <summary>
    /// Handles common setting accessing and manipulation.
    /// </summary>
    public class PersistentSetting<T>
    {

        private string name;

        private T value;
        private T defaultValue;

        private Boolean hasValue;

        public PersistentSetting(string name, T defaultValue)
        {
            this.name = name;
            this.defaultValue = defaultValue;
        }

        public T Value
        {
            get
            {
                if (!hasValue)
                {
                    if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue(name, out value))
                    {
                        value = defaultValue;
                        // The default goes into the settings dictionary here, but Save is not
                        // called, so it reaches disk only on a later save.
                        IsolatedStorageSettings.ApplicationSettings[name] = value;
                    }

                    hasValue = true;
                }

                return value;
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[name] = value;
                this.value = value;
                hasValue = true;

                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public T DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        public void ForceRefresh()
        {
            hasValue = false;
        }
    }
}
