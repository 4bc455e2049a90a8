// Stand-in for the Windows Phone 8 platform: the application settings store. Save() writes the
// settings with their types into one file of the real isolated storage; the first access in a new
// process loads them again.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;

[assembly: InternalsVisibleTo("Tests")]

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// A dictionary of the application's settings.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = Load();
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            if (!values.TryAdd(key, value))
            {
                throw new ArgumentException("Key exists: " + key);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored))
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Each value is stored as its type's assembly-qualified name and its JSON.
        /// </summary>
        public void Save()
        {
            var saved = values.Where(p => p.Value != null).ToDictionary(p => p.Key,
                p => new[] { p.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(p.Value, p.Value.GetType()) });
            lock (values)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.CreateFile(FileName))
                {
                    JsonSerializer.Serialize(stream, saved);
                }
            }
        }

        /// <summary>
        /// Forgets the loaded settings, so the next access loads the saved file as a new process
        /// would.
        /// </summary>
        internal static void Unload()
        {
            applicationSettings = null;
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    {
                        foreach (var p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream))
                        {
                            settings.values[p.Key] = JsonSerializer.Deserialize(p.Value[1], Type.GetType(p.Value[0]));
                        }
                    }
                }
            }
            return settings;
        }
    }
}
