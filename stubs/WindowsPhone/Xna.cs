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
    /// <summary>
    /// A sound read from a WAV stream; nothing is played here.
    /// </summary>
    public class SoundEffect
    {
        private SoundEffect()
        {
        }

        /// <summary>
        /// Takes a RIFF/WAVE stream and throws for anything else, as XNA does.
        /// </summary>
        public static SoundEffect FromStream(Stream stream)
        {
            var header = new byte[12];
            int read = stream.ReadAtLeast(header, header.Length, false);
            string text = System.Text.Encoding.ASCII.GetString(header, 0, read);
            if (read < header.Length || !text.StartsWith("RIFF") || !text.EndsWith("WAVE"))
            {
                throw new System.ArgumentException("Ensure that the specified stream contains valid PCM wave data.");
            }
            return new SoundEffect();
        }

        public bool Play()
        {
            return true;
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
