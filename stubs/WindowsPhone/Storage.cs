// Stand-in for the Windows Phone 8 platform: the Windows.Storage folders, files and streams. The
// known folders are real folders under the root that the environment variable CAMERALENS_STORAGE
// names (by default a folder under the temp folder).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Search;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public enum StorageDeleteOption
    {
        Default = 0,
        PermanentDelete = 1,
    }

    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1,
    }

    public static class KnownFolders
    {
        /// <summary>
        /// The folder all known folders live in; the environment variable CAMERALENS_STORAGE
        /// points it elsewhere.
        /// </summary>
        public static string Root
        {
            get
            {
                return System.Environment.GetEnvironmentVariable("CAMERALENS_STORAGE")
                    ?? Path.Combine(Path.GetTempPath(), "CameraLensStorage");
            }
        }

        public static StorageFolder CameraRoll
        {
            get { return StorageFolder.Known("Camera Roll"); }
        }

        public static StorageFolder PicturesLibrary
        {
            get { return StorageFolder.Known("Pictures"); }
        }

        public static StorageFolder SavedPictures
        {
            get { return StorageFolder.Known("Saved Pictures"); }
        }
    }

    public class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        internal static StorageFolder Known(string name)
        {
            var folder = new StorageFolder(System.IO.Path.Combine(KnownFolders.Root, name));
            Directory.CreateDirectory(folder.Path);
            return folder;
        }

        public async Task<StorageFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("No folder " + name, path);
            }
            return new StorageFolder(path);
        }

        public async Task<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (Directory.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("Folder exists: " + name);
                    case CreationCollisionOption.ReplaceExisting:
                        Directory.Delete(path, true);
                        break;
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniquePath(path);
                        break;
                }
            }
            // Parent folders that no longer exist are made along with this one here, unlike the
            // Windows Runtime, which fails when this folder has been deleted.
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }

        public async Task<StorageFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No file " + name, path);
            }
            return new StorageFile(path);
        }

        public async Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            if (!Directory.Exists(Path))
            {
                throw new FileNotFoundException("No folder " + Path, Path);
            }
            string path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File exists: " + name);
                    case CreationCollisionOption.OpenIfExists:
                        return new StorageFile(path);
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniquePath(path);
                        break;
                }
            }
            File.Create(path).Dispose();
            StorageFile.Stamp(path);
            return new StorageFile(path);
        }

        /// <summary>
        /// Only the folder's own files; subfolders are not walked.
        /// </summary>
        public async Task<IReadOnlyList<StorageFile>> GetFilesAsync(CommonFileQuery query)
        {
            if (!Directory.Exists(Path))
            {
                throw new FileNotFoundException("No folder " + Path, Path);
            }
            return Directory.GetFiles(Path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new StorageFile(p)).ToList();
        }

        public async Task DeleteAsync()
        {
            if (!Directory.Exists(Path))
            {
                throw new FileNotFoundException("No folder " + Path, Path);
            }
            Directory.Delete(Path, true);
        }

        /// <summary>
        /// "a.jpg" becomes "a (2).jpg", then "a (3).jpg", until the name is free.
        /// </summary>
        private static string UniquePath(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            string stem = System.IO.Path.GetFileNameWithoutExtension(path);
            string extension = System.IO.Path.GetExtension(path);
            for (int i = 2; ; i++)
            {
                string candidate = System.IO.Path.Combine(folder, stem + " (" + i + ")" + extension);
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }

    public class StorageFile
    {
        private static readonly ConcurrentDictionary<string, DateTimeOffset> created = new ConcurrentDictionary<string, DateTimeOffset>();

        public StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>
        /// The file system's creation time ticks too coarsely to order files made one after the
        /// other, so files made in this process keep the precise time they were made.
        /// </summary>
        public DateTimeOffset DateCreated
        {
            get
            {
                DateTimeOffset time;
                return created.TryGetValue(Path, out time) ? time : new DateTimeOffset(File.GetCreationTime(Path));
            }
        }

        internal static void Stamp(string path)
        {
            created[path] = DateTimeOffset.Now;
        }

        public async Task DeleteAsync(StorageDeleteOption option)
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("No file " + Name, Path);
            }
            File.Delete(Path);
        }

        public async Task<IRandomAccessStream> OpenAsync(FileAccessMode mode)
        {
            var access = mode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite;
            return new RandomAccessStream(new FileStream(Path, FileMode.Open, access, FileShare.ReadWrite));
        }
    }
}

namespace Windows.Storage.Search
{
    public enum CommonFileQuery
    {
        DefaultQuery = 0,
    }
}

namespace Windows.Storage.Streams
{
    public interface IOutputStream : IDisposable
    {
        Stream AsStream();
    }

    public interface IRandomAccessStream : IOutputStream
    {
        IOutputStream GetOutputStreamAt(ulong position);

        Task<bool> FlushAsync();
    }

    /// <summary>
    /// A Windows Runtime stream over a .NET stream.
    /// </summary>
    public class RandomAccessStream : IRandomAccessStream
    {
        private readonly Stream stream;

        public RandomAccessStream(Stream stream)
        {
            this.stream = stream;
        }

        public Stream AsStream()
        {
            return stream;
        }

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            // This stub seeks this same stream and returns it, so writes through the result move
            // this stream's position, and disposing the result closes this stream. The Windows
            // Runtime instead returns a separate output stream that starts at the position.
            stream.Seek((long)position, SeekOrigin.Begin);
            return this;
        }

        public async Task<bool> FlushAsync()
        {
            await stream.FlushAsync();
            return true;
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}

namespace System.IO
{
    /// <summary>
    /// The adapters between .NET streams and Windows Runtime streams.
    /// </summary>
    public static class WindowsRuntimeStreamExtensions
    {
        public static global::Windows.Storage.Streams.IOutputStream AsOutputStream(this Stream stream)
        {
            return new global::Windows.Storage.Streams.RandomAccessStream(stream);
        }

        public static Stream AsStreamForWrite(this global::Windows.Storage.Streams.IOutputStream stream)
        {
            return stream.AsStream();
        }
    }

    public static class WindowsRuntimeStorageExtensions
    {
        public static async Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.StorageFile file)
        {
            return new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public static async Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.StorageFile file)
        {
            return new FileStream(file.Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        }
    }
}
