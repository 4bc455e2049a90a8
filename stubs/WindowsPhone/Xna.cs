// Stand-in for the Windows Phone 8 platform: the XNA framework parts the library calls (the
// dispatcher, sound effects and the media library).
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Nothing to pump here.
        /// </summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        public static SoundEffect FromStream(Stream stream)
        {
            throw new System.NotImplementedException();
        }

        public bool Play()
        {
            throw new System.NotImplementedException();
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        public void SavePictureToCameraRoll(string name, byte[] source)
        {
            Save(Windows.Storage.KnownFolders.CameraRoll, name, source);
        }

        public void SavePicture(string name, byte[] source)
        {
            Save(Windows.Storage.KnownFolders.SavedPictures, name, source);
        }

        private static void Save(Windows.Storage.StorageFolder folder, string name, byte[] source)
        {
            string path = Path.Combine(folder.Path, Path.GetFileName(name));
            File.WriteAllBytes(path, source);
            Windows.Storage.StorageFile.Stamp(path);
        }
    }
}
