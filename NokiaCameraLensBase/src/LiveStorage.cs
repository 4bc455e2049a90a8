using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Media;

namespace Nokia.CameraLensBase
{
    /// <summary>
    /// Helper class for handling saved images
    /// </summary>
    public static class LiveStorage
    {
        static List<List<string>> imageFiles = new List<List<string>>();
        static List<List<string>> thumbnailFiles = new List<List<string>>();

        // saved files settings
        const string settingsIndex = "index";
        const string settingsDate = "date";

        static int lastIndex = -1;
        static DateTime lastDate;

        static Mutex mutex = new Mutex(false, "appSettings");
        static object saveLock = new object();


        /// <summary>
        /// Gets the image files list point
        /// </summary>
        public static List<List<string>> ImageFiles
        {
            get { return LiveStorage.imageFiles; }

            set { LiveStorage.imageFiles = value; }
        }


        /// <summary>
        /// Gets the thumbnail files list pointer
        /// </summary>
        public static List<List<string>> ThumbnailFiles
        {
            get { return LiveStorage.thumbnailFiles; }

            set { LiveStorage.thumbnailFiles = value; }
        }

        /// <summary>
        /// Getter method for checking if there is any saved images
        /// </summary>
        /// <returns>True if there are images, false if not.</returns>
        public static bool HasImages()
        {
            return imageFiles.Count > 0;
        }

        /// <summary>
        /// Is the lens still saving?
        /// </summary>
        public static bool IsSaving { get; private set; }

        /// <summary>
        /// Method to be called when the application needs to save the images.
        /// </summary>
        public static void SaveImages()
        {
            IsSaving = true;

            // Image and thumbnail groups are walked in parallel, so both lists must have the same
            // group and item counts.
            for (int i = 0; i < imageFiles.Count; i++)
            {
                for (int j = 0; j < imageFiles[i].Count; j++)
                {
                    SaveImage(imageFiles[i][j], thumbnailFiles[i][j]);
                }
            }

            // Lists are cleared only after every save finished; an exception from SaveImage leaves
            // all groups in place, including already saved ones.
            imageFiles.Clear();
            thumbnailFiles.Clear();

            IsSaving = false;
        }

        /// <summary>
        /// Save an image associated with the filename to camera roll. The image is read from isolated storage.
        /// </summary>
        /// <param name="filename">Name of the file to save</param>
        public static void SaveImageToMediaLibrary(string filename)
        {
            var mediaLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary();
            mediaLibrary.SavePictureToCameraRoll(filename, IsoStorage.GetImageFromIsolatedStorage(filename));
        }


        /// <summary>
        /// Save an image associated with the filename to camera roll.
        /// </summary>
        /// <param name="filename">Name of the file to save</param>
        /// <param name="imageBuffer">The byte buffer for the image</param>
        public static void SaveImageToMediaLibrary(string filename, byte[] imageBuffer)
        {
            var mediaLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary();
            mediaLibrary.SavePictureToCameraRoll(filename, imageBuffer);
        }


        /// <summary>
        /// Save an image associated with the filename to saved pictures.
        /// </summary>
        /// <param name="filename">Name of the file to save</param>
        /// <param name="imageBuffer">The byte buffer for the image</param>
        public static void SaveImageToSavedPictures(string filename, byte[] imageBuffer)
        {
            new Microsoft.Xna.Framework.Media.MediaLibrary().SavePicture(filename, imageBuffer);
        }

        /// <summary>
        /// Save an image associated with the filename to saved pictures. The image is read from isolated storage.
        /// </summary>
        /// <param name="filename">Name of the file to save</param>
        public static void SaveImageToSavedPictures(string filename)
        {
            SaveImageToSavedPictures(filename, IsoStorage.GetImageFromIsolatedStorage(filename));
        }

        /// <summary>
        /// A worker object for saving images even though the camera application would have exited
        /// </summary>
        public class BackgroundSaveThread
        {
            List<string> imageList;
            List<string> thumbnailList;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="imageList">List of image filenames</param>
            /// <param name="thumbnailList">List of thumbnail filenames</param>
            public BackgroundSaveThread(List<string> imageList, List<string> thumbnailList)
            {
                this.imageList = imageList;
                this.thumbnailList = thumbnailList;
            }

            /// <summary>
            /// Worker method for saving all the images, call in a thread.
            /// </summary>
            public void ThreadProc()
            {
                // Runs on its own thread, concurrently with SaveImage calls on other threads,
                // which all share lastIndex and lastDate.
                for (int i = 0; i < imageList.Count; i++)
                {
                    SaveImage(imageList[i], thumbnailList[i]);
                }
            }
        }

        /// <summary>
        /// Add a new key-value or if one already exists, update its value
        /// </summary>
        /// <param name="Key">Key of the object</param>
        /// <param name="value">New value of the object</param>
        private static void AddOrUpdateSettingsValue(string Key, Object value)
        {
            // Named mutex serialises writes to application settings, including those from
            // background save threads.
            mutex.WaitOne();
            try
            {
                bool valueChanged = false;

                // If the key exists
                if (IsolatedStorageSettings.ApplicationSettings.Contains(Key))
                {
                    // If the value has changed
                    if (IsolatedStorageSettings.ApplicationSettings[Key] != value)
                    {
                        // Store the new value
                        IsolatedStorageSettings.ApplicationSettings[Key] = value;
                        valueChanged = true;
                    }
                }
                // Otherwise create the key.
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add(Key, value);
                    valueChanged = true;
                }

                // If the value has been changed, save it to the storage
                if (valueChanged)
                {
                    // Save is skipped when nothing changed to avoid needless storage writes.
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        
        private static T GetSettingsValueOrDefault<T>(string Key, T defaultValue)
        {
            T value = defaultValue;

            // If the key exists, retrieve the value.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(Key))
            {
                // If the stored value is not of type T, this may throw instead of returning the
                // default.
                IsolatedStorageSettings.ApplicationSettings.TryGetValue(Key, out value);
            }
            // Otherwise, use the default value.

            return value;
        }
        private const string timesAppUsed = "timesAppUsed";
        public static int TimesAppUsed
        {
            get
            {
                return GetSettingsValueOrDefault<int>(timesAppUsed, 0);
            }

            set
            {
                AddOrUpdateSettingsValue(timesAppUsed, value);
            }
        }


        /// <summary>
        /// Save the lastIndex variable to Isolated Storage
        /// </summary>
        public static void UpdateLastIndexToIsolatedStorage()
        {
            AddOrUpdateSettingsValue(settingsIndex, lastIndex);
            // The date is written only when the counter is 0, which is the first save after a day
            // change; later saves on the same day keep the stored date valid.
            if (lastIndex == 0)
            {
                AddOrUpdateSettingsValue(settingsDate, DateTime.Today);
            }
        }

        /// <summary>
        /// Load the lastIndex variable from Isolated Storage
        /// </summary>
        public static void UpdateInformationFromIsolatedStorage()
        {
            // With no stored date this defaults to today, so a stored index is then trusted as
            // today's.
            lastDate = GetSettingsValueOrDefault<DateTime>(settingsDate, DateTime.Today);

            // On a new day the stored index belongs to an older date and is discarded; saving will
            // restart numbering at 0.
            if (lastDate != DateTime.Today)
            {
                lastDate = DateTime.Today;
                lastIndex = -1;
            }
            else
            {
                lastIndex = GetSettingsValueOrDefault<int>(settingsIndex, -1);

                // Values below -1 would yield negative counters in file names, so they are
                // clamped.
                if (lastIndex < -1)
                    lastIndex = -1;
            }
        }

        /// <summary>
        /// Method that is commonly used in saving images (only one in this camera lens implementation)
        /// </summary>
        public static void SaveImage(string fileName, string thumbnailName)
        {
            // Saves run on background threads too, so the day, the counter and its stored copy
            // change under one lock.
            lock (saveLock)
            {
                DateTime today = DateTime.Today;
                // The date is rechecked at save time so numbering restarts when the app runs across
                // midnight.
                if (lastDate != today)
                {
                    lastDate = today;
                    lastIndex = -1; // will increase to zero afterwards
                }

                // The counter is pre-incremented, so -1 becomes 0 for the first save of a day. The
                // name is the date plus a four-digit counter, e.g. 7 on 5 March 2024 gives
                // NWP_240305_0007.jpg; past 9999 the counter just grows wider.
                string newName = String.Format("NWP_{0:yyMMdd}_{1:0000}.jpg", lastDate, ++lastIndex);
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Outside the debugger a missing source or failed move throws, and the counter has
                    // already advanced, so that number is skipped.
                    if (isoStore.FileExists(fileName))
                    {
                        isoStore.MoveFile(fileName, newName);
                        if (isoStore.FileExists(newName))
                        {
                            SaveImageToMediaLibrary(newName);
                        }
                        else if (!Debugger.IsAttached)
                        {
                            throw new Exception();
                        }
                    }
                    else if (!Debugger.IsAttached)
                    {
                        throw new Exception();
                        // something went wrong if we don't obtain picture file anymore
                    }
                }
                // The moved file and the thumbnail are removed from isolated storage after the copy to
                // the camera roll, so the original fileName no longer exists once this returns.
                IsoStorage.DeleteFilesFromIsolatedStorage(new List<string> { newName, thumbnailName });
                // Runs after every save, so a restart on the same day continues the counter instead of
                // reusing a name.
                UpdateLastIndexToIsolatedStorage();
            }
        }

        /// <summary>
        /// Method that needs to be called (if using background saving) when the image is begun to be saved to a file
        /// </summary>
        /// <param name="fileName">The name of the image</param>
        /// <param name="newItem">true, if the image is a new one</param>
        public static void AddImageFile(string fileName, bool newItem = true)
        {
            // new item needs to be added in order the image to be saved to the right group
            if (newItem || imageFiles.Count == 0)
            {
                // Each new image opens its own group; with no group yet, a continuation image also
                // starts one.
                imageFiles.Add(new List<string>() { fileName });
                return;
            }
            // first image was not yet saved
            imageFiles[imageFiles.Count - 1].Add(fileName);

        }

        /// <summary>
        /// Method that needs to be called (if using background saving) when the thumbnail is begun to be saved to a file
        /// </summary>
        /// <param name="fileName">The name of the thumbnail</param>
        /// <param name="newItem">true, if the image is a new one</param>
        public static void AddThumbnailFile(string fileName, bool newItem = true)
        {
            // new item needs to be added in order the image to be saved to the right group
            if (newItem || thumbnailFiles.Count == 0)
            {
                thumbnailFiles.Add(new List<string>() { fileName });
                return;
            }
            // first image was not yet saved
            thumbnailFiles[thumbnailFiles.Count - 1].Add(fileName);
        }

        /// <summary>
        /// Method that ensures the "image stack" will always limit to a value that is set so that we don't have too
        /// many saved composition images in the isolated storage that cause memory problems for the decoder.
        /// </summary>
        /// <returns>True if the oldest group was handed to a background save, false otherwise.</returns>
        public static bool EnforceStackLimit(int imageStackMaxCount = 1, int imageMaxCount = 21)
        {
            int totalCount = 0;
            int i;
            // Counts are taken from thumbnails, assuming thumbnail groups mirror image groups.
            for (i = 0; i < thumbnailFiles.Count; i++)
            {
                totalCount += thumbnailFiles[i].Count;
            }

            // Check for count.
            int count = thumbnailFiles.Count;

            // With defaults, a second group or a 22nd image triggers the save. Only the oldest
            // group is handed off per call, so a caller may need to call repeatedly.
            if (count > imageStackMaxCount || totalCount > imageMaxCount)
            {
                // The group lists are passed by reference to the worker and then dropped from the
                // stack, so the worker owns them.
                BackgroundSaveThread bst = new BackgroundSaveThread(imageFiles[0], thumbnailFiles[0]);
                new Thread(bst.ThreadProc).Start();
                imageFiles.RemoveAt(0);
                thumbnailFiles.RemoveAt(0);
                return true;                 
            }
            return false;
        }
    }
}
