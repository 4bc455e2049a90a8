/*
 * Stores captured images, their thumbnails and backing data, and recorded videos as files in
 * either the Camera Roll or a named subfolder of the Pictures library, and keeps a running count
 * of the image files there. An image is written first under a timestamped name. The name it
 * actually got is then persisted in LastStoredFile, and the thumbnail and backing-data saves build
 * their own names from that stored value by swapping the extension. Because of this, AddImageAsync
 * (or FinilizeSavingVideoAsync) must run before AddThumbnailAsync or AddBackingDataAsync. The
 * image count is rebuilt from the folder by RefreshAsync and adjusted in place by the add and
 * delete methods. Reads return null rather than throwing when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Search;
using Windows.Foundation;
using Nokia.CameraLensBase.MultiJpeg;
using Nokia.CameraLensBase.Settings;

namespace Nokia.CameraLensBase.MediaLibrary
{
    public class PictureAlbum : IPictureAlbum
    {
        public event EventHandler AlbumRefreshed;
        public event EventHandler AlbumDeleted;
        public event EventHandler ImageSaved;
        public event EventHandler ThumbnailSaved;
        public event EventHandler BackingDataSaved;

        /// <summary>
        /// Exposes the unsigned internal counter as an int, so it counts only files whose names end
        /// in the image extension.
        /// </summary>
        public int ImageCount => (int)this.numberOfFilesInAlbum;

        public const string BackingDataFileExtension = "NPO";
        public const string ImageFileExtension = "jpg";
        public const string ThumbnailFileExtension = "jpgtn";
        public const string FilePrefix = "WP";
        public const string VideoFileExtension = "mp4";
        internal const string AlbumImageLastImageName = "albumLastImageName";
        internal const string numberFormatting = "D6";
        internal const string fileExtensionDelimiter = ".";
        internal const string filePartDelimiter = "_";
        internal const string dateFormat = "yyyyMMdd_HH_mm_ss";
        internal const string CameraRollName = "Camera Roll";
        /// <summary>
        /// Set by UpdateImageIndex, incremented by AddImageAsync, decremented by DeleteAlbumFile
        /// and reset by DeleteAlbumFiles. It is not recomputed between those calls.
        /// </summary>
        internal uint numberOfFilesInAlbum;
        
        internal enum FileMode
        {
            OpenForWriting, OpenForReading,
        }

        private const int bufferSize = 32768;

        /// <summary>
        /// Maps each FileType member to its extension; any value outside the three listed members,
        /// such as an out-of-range int cast to FileType, reaches the throw.
        /// </summary>
        private static string FileExtensionForType(FileType type)
        {
            switch (type)
            {
                case FileType.BackingData:
					return PictureAlbum.BackingDataFileExtension;                
                case FileType.Image:
					return PictureAlbum.ImageFileExtension;                
                case FileType.Thumbnail:
                    return PictureAlbum.ThumbnailFileExtension;
                
            }
            throw new Exception();
        }

        /// <summary>
        /// Holds the name the last image or video was actually saved under; the thumbnail and
        /// backing-data names are derived from it.
        /// </summary>
        PersistentSetting<string> LastStoredFile { get; set; }

        public int FileCount { get; private set; }

        public string AlbumName { get; private set; }

        public string LensIdentifier { get; private set; }

        /// <summary>
        /// The Camera Roll name selects the known Camera Roll folder; any other name is looked up
        /// as a subfolder of the Pictures library, and a missing subfolder surfaces as
        /// FileNotFoundException, which most callers here catch.
        /// </summary>
        async private Task<StorageFolder> GetPictureFolder()
        {
            if (this.AlbumName == CameraRollName)
            {
                return Windows.Storage.KnownFolders.CameraRoll;
            }
            else
            {
                return await Windows.Storage.KnownFolders.PicturesLibrary.GetFolderAsync(this.AlbumName);
            }            
        }

        /// <summary>
        /// OpenIfExists makes repeated calls harmless; the Camera Roll is a known folder and is
        /// never created here.
        /// </summary>
        async private Task CreatePictureFolder(string albumName)
        {
            if (albumName != CameraRollName)
            {
                await Windows.Storage.KnownFolders.PicturesLibrary.CreateFolderAsync(this.AlbumName, CreationCollisionOption.OpenIfExists);
            }
        }

        public enum FileType : int
        {
            Image, 
            Thumbnail, 
            BackingData
        }

        /// <summary>
        /// With no album name given, the album reads and writes the Camera Roll directly.
        /// </summary>
        public PictureAlbum(string lensIdentifier, string albumName = CameraRollName)
        {
			this.AlbumName = albumName;
            this.LensIdentifier = lensIdentifier;
            LastStoredFile = new PersistentSetting<string>(AlbumImageLastImageName, "");
        }

        /// <summary>
        /// Path.ChangeExtension replaces everything after the last dot, so "WP_A.jpgtn" becomes
        /// "WP_A.jpg".
        /// </summary>
        public string ConvertToImageFileName(string fileName)
        {
            return System.IO.Path.ChangeExtension(fileName, PictureAlbum.ImageFileExtension);
        }


        /// <summary>
        /// For example, "WP_A.jpg" becomes "WP_A.jpgtn"; the image and thumbnail therefore share a
        /// base name.
        /// </summary>
        public string GetThumbnailNameForImageName(string imageName)
        {
            return System.IO.Path.ChangeExtension(imageName, PictureAlbum.ThumbnailFileExtension);
        }

        public string GetBackingDataNameForImageName(string imageName)
        {
            return System.IO.Path.ChangeExtension(imageName, PictureAlbum.BackingDataFileExtension);
        }
        
        /// <summary>
        /// A missing folder or missing file both raise FileNotFoundException, which is swallowed,
        /// so deleting an absent file is not an error.
        /// </summary>
        public async Task DeleteAlbumFile(string imageName)
        {
			try
            {
                var folder = await GetPictureFolder();
                var file = await folder.GetFileAsync(imageName);
                await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                // Only a deleted image was counted, and only while the count is above zero.
                if (imageName.EndsWith(ImageFileExtension) && this.numberOfFilesInAlbum > 0)
                {
                    this.numberOfFilesInAlbum--;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // no-op, doesn't exist anymore
            }
        }

        /// <summary>
        /// Deletes every file in the folder, including thumbnails, backing data and videos, but
        /// leaves the folder itself. It returns true whether or not the folder existed; exceptions
        /// other than FileNotFoundException propagate.
        /// </summary>
        public async Task<bool> DeleteAlbumFiles()
        {
            try
            {
                var folder = await GetPictureFolder();
                var files = await folder.GetFilesAsync(Windows.Storage.Search.CommonFileQuery.DefaultQuery);
                foreach (var file in files)
                {
                    try
                    {
                        await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // no-op, doesn't exist anymore
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                //succeeds - no file = no image, return true
            }
            // Reached both after deleting and when the folder was missing, so the count is zero in
            // either case.
            this.numberOfFilesInAlbum = 0;
            return true;
        }

        /// <summary>
        /// Removes the folder itself. AlbumDeleted fires only when the deletion succeeded, but the
        /// method returns true even when the folder was not found.
        /// </summary>
        public async Task<bool> DeleteAlbum()
        {
            try
            {
                var folder = await GetPictureFolder();
                await folder.DeleteAsync();
                if (this.AlbumDeleted != null)
                {
                    this.AlbumDeleted(this, new EventArgs());
                }
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                //succeeds - no file = no image, return true
            }
            return true;
        }

        /// <summary>
        /// UpdateImageIndex swallows its own errors and zeroes the counts, so AlbumRefreshed still
        /// fires after a failed scan.
        /// </summary>
        public async Task RefreshAsync()
        {
            try
            {
                await this.UpdateImageIndex();
                if (this.AlbumRefreshed != null)
                {
                    this.AlbumRefreshed(this, new EventArgs());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        async private Task<IReadOnlyList<StorageFile>> GetAlbumFilesAsync()
        {
            var folder = await GetPictureFolder();
            return await folder.GetFilesAsync(Windows.Storage.Search.CommonFileQuery.DefaultQuery);
        }

        /// <summary>
        /// Creates the folder first so that looking it up for a new album does not fail.
        /// </summary>
        async private Task UpdateImageIndex()
        {
            try
            {
                await this.CreatePictureFolder(this.AlbumName);
                var files = await this.GetAlbumFilesAsync();
                // FileCount counts every file, while the image count keeps only names ending in
                // "jpg". For a.jpg, a.jpgtn and a.NPO, FileCount is 3 and the image count is 1.
                this.FileCount = files.Count;
				// EndsWith here is case-sensitive, so a file ending in ".JPG" is counted in
				// FileCount but not as an image.
				var query = from item in files.ToList()
                            where item.Name.EndsWith(ImageFileExtension)
                            select item;

				this.numberOfFilesInAlbum = (uint) query.Count();
            }
            catch
            {
                this.numberOfFilesInAlbum = 0;
                this.FileCount = 0;
            }
        }

        /// <summary>
        /// Returns the most recently created image file. The folder is not created first, so a
        /// missing album folder raises FileNotFoundException to the caller.
        /// </summary>
        public async Task<StorageFile> LatestFile()
        {
            var files = await this.GetAlbumFilesAsync();
            var query = from item in files.ToList()
                        where item.Name.EndsWith(ImageFileExtension)
                        select item;

            // Sorting oldest first and taking Last yields the newest DateCreated.
            var orderedQuery = from item in query.ToList()
                               orderby item.DateCreated ascending
                               select item;

            if (orderedQuery.Count() == 0)
            {
                throw new PictureAlbumEmptyException("No images in album");
            }

            return orderedQuery.Last();
        }

        public async Task<Stream> GetFileAsync(string name)
        {
            return await this.GetFileStreamForReading(name);
        }

		/// <summary>
		/// Produces "WP_" + local time to the second + "_" + lens identifier + ".jpg", e.g.
		/// "WP_&lt;yyyyMMdd&gt;_&lt;HH&gt;_&lt;mm&gt;_&lt;ss&gt;_X.jpg" for lens X. Two names
		/// generated within the same second are equal, which is why image saves use
		/// GenerateUniqueName.
		/// </summary>
		internal string GenerateNewImageName()
		{
            var newFilename =
              PictureAlbum.FilePrefix + filePartDelimiter                  
                  + DateTime.Now.ToString(dateFormat) + filePartDelimiter
                  + this.LensIdentifier + fileExtensionDelimiter + ImageFileExtension;
				
            return newFilename;
		}

        /// <summary>
        /// Same pattern as the image name but ending in ".mp4", so videos never add to the image
        /// count.
        /// </summary>
        internal string GenerateNewVideoName()
        {
            var newFilename =
              PictureAlbum.FilePrefix + filePartDelimiter
                  + DateTime.Now.ToString(dateFormat) + filePartDelimiter
                  + this.LensIdentifier + fileExtensionDelimiter + VideoFileExtension;

            return newFilename;
        }

        public async Task<Stream> GetImageAsync(string name)
        {
            return await this.GetFileStreamForReading(name);
        }

        public async Task<Stream> GetThumbnailAsync(string imageName)
        {
            return await this.GetFileStreamForReading(this.GetThumbnailNameForImageName(imageName));
        }        

        public async Task<Stream> GetBackingDataAsync(string imageName)
        {
            return await this.GetFileStreamForReading(this.GetBackingDataNameForImageName(imageName));
        }

        /// <summary>
        /// Returns null when the folder or file is missing; any stream returned must be disposed by
        /// the caller.
        /// </summary>
        internal async Task<Stream> GetFileStreamForReading(string name)
        {
			try
            {
                var folder = await GetPictureFolder();
                StorageFile currentFile = await folder.GetFileAsync(name);
                return await currentFile.OpenStreamForReadAsync();
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Ensures the album folder exists before every file creation; the default option
        /// overwrites a file with the same name.
        /// </summary>
        async private Task<StorageFile> CreateAlbumFileAsync(string name, CreationCollisionOption option = CreationCollisionOption.ReplaceExisting)
        {
            await this.CreatePictureFolder(this.AlbumName);
            var picturesFolder = await GetPictureFolder();
            return await picturesFolder.CreateFileAsync(name, option);
        }

        /// <summary>
        /// ReplaceExisting means an existing file of that name is replaced, so the caller writes
        /// into an empty file and must dispose the returned stream.
        /// </summary>
        internal async Task<Stream> GetFileStreamForWriting(string name)
        {
            try
            {
                var file = await this.CreateAlbumFileAsync(name);
                return await file.OpenStreamForWriteAsync();
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        public async Task<Stream> GetBackingDataStreamForWritingAsync(string imageName)
        {
            return await this.GetFileStreamForWriting(this.GetBackingDataNameForImageName(imageName));
        }

        /// <summary>
        /// Copies from the source stream's current position to its end, without rewinding it or
        /// disposing it. The returned name can differ from the requested one when
        /// GenerateUniqueName adds a suffix such as " (2)".
        /// </summary>
        internal async Task<string> AddFileAsync(Stream fileStream, string name, CreationCollisionOption option)
        {
            if (fileStream == null)
            {
                throw new PictureAlbumNullFileStreamException("Null file stream in AddFileAsync");
            }
            var file = await this.CreateAlbumFileAsync(name, option);
            using (var fs = await file.OpenAsync(FileAccessMode.ReadWrite))
            {
                using (var outStream = fs.GetOutputStreamAt(0))
                {
                    // Get the stream representation.
                    using (Stream outputStream = outStream.AsStreamForWrite())
                    {
                        await fileStream.CopyToAsync(outputStream);
                        // Flushes before the using blocks close so the copied bytes reach the
                        // file.
                        await outputStream.FlushAsync();
                    }
                }
            }
            return file.Name;
        }

        public async Task ReplaceImageAsync(Stream fileStream, string name)
        {
            await this.AddFileAsync(fileStream, name, CreationCollisionOption.ReplaceExisting);
        }

        public async Task ReplaceThumbnailAsync(Stream fileStream, string imageName)
        {
            await this.AddFileAsync(fileStream, this.GetThumbnailNameForImageName(imageName), CreationCollisionOption.ReplaceExisting);
        }

        public async Task ReplaceBackingDataAsync(Stream fileStream, string imageName)
        {
            await this.AddFileAsync(fileStream, this.GetBackingDataNameForImageName(imageName), CreationCollisionOption.ReplaceExisting);
        }

        public void AddComplete()
        {
        }
		
        /// <summary>
        /// Names the backing data after LastStoredFile, so it belongs to whichever image or video
        /// was saved most recently; an earlier file's backing data is overwritten only if it has
        /// the same base name.
        /// </summary>
        public async Task<string> AddBackingDataAsync(Stream fileStream)
        {
            string lastBackingDataName = this.GetBackingDataNameForImageName(LastStoredFile.Value);
            await this.AddFileAsync(fileStream, lastBackingDataName, CreationCollisionOption.ReplaceExisting);

            if (this.BackingDataSaved != null)
            {
                this.BackingDataSaved(this, new EventArgs());
            }
            return lastBackingDataName;
        }

        /// <summary>
        /// The thumbnail name comes from LastStoredFile in the same way, so it must follow the
        /// image save it belongs to.
        /// </summary>
        public async Task<string> AddThumbnailAsync(Stream fileStream)
        {
            string thumbnailName = this.GetThumbnailNameForImageName(LastStoredFile.Value);
            await this.AddFileAsync(fileStream, thumbnailName, CreationCollisionOption.ReplaceExisting);

            if (this.ThumbnailSaved != null)
            {
                this.ThumbnailSaved(this, new EventArgs());
            }

            return thumbnailName;
        }

        public async Task<string> AddImageAsync(Stream fileStream)
        {
            var newImageName = this.GenerateNewImageName();
            // GenerateUniqueName keeps two shots taken within the same second from overwriting
            // each other, and the stored name is the one the file really got.
            var savedImageName = await this.AddFileAsync(fileStream, newImageName, CreationCollisionOption.GenerateUniqueName);
            this.LastStoredFile.Value = savedImageName;

			this.numberOfFilesInAlbum++;
            if (this.ImageSaved != null)
            {
                this.ImageSaved(this, new EventArgs());
            }            
            return this.LastStoredFile.Value;
        }

        /// <summary>
        /// Pairs an open video stream with the name it was created under. Copies of this struct
        /// share the same stream object, but Dispose clears the fields only on the copy it is
        /// called on.
        /// </summary>
        public struct VideoFileDesc : IDisposable
        {
            private string fileName;

            public Windows.Storage.Streams.IRandomAccessStream stream;

            public VideoFileDesc(Windows.Storage.Streams.IRandomAccessStream stream, string fileName)
            {
                this.fileName = fileName;
                this.stream = stream;
            }

            public string GetFileName => this.fileName;

            public void Dispose()
            {
                fileName = null;

                this.stream.Dispose();
                stream = null;
            }
        }

        /// <summary>
        /// Starts a video save. The caller writes into the returned stream, then calls
        /// FinilizeSavingVideoAsync, then disposes the descriptor. The image count is not changed.
        /// </summary>
        async public Task<VideoFileDesc> InitializeSavingVideoAsync()
        {
            string newVideoName = this.GenerateNewVideoName();
            var file = await this.CreateAlbumFileAsync(newVideoName, CreationCollisionOption.GenerateUniqueName);
            var stream = await file.OpenAsync(FileAccessMode.ReadWrite);
            return new VideoFileDesc(stream, file.Name);
        }

        /// <summary>
        /// Flushes but does not close the stream. Recording the video's name in LastStoredFile
        /// makes later thumbnail and backing-data saves attach to this video.
        /// </summary>
        async public Task FinilizeSavingVideoAsync(VideoFileDesc file)
        {
            if (file.stream == null)
            {
                throw new PictureAlbumNullFileStreamException("Null file stream in FinilizeSavingVideoAsync");
            }
            await file.stream.FlushAsync();
            this.LastStoredFile.Value = file.GetFileName;
        }

        /// <summary>
        /// The order matters: the image save sets LastStoredFile, the thumbnail name is derived
        /// from it, and the backing data is written under the image's name. It returns the image
        /// name and the thumbnail name, in that order.
        /// </summary>
        async public Task<string[]> AddImageSetAsync(IImageData imdata, int coverIndex = 0)
        {
            Stream imageStream = imdata.ImageInMemoryStream(coverIndex);
            Stream thumbnailStream = imdata.ThumbnailInMemoryStream(coverIndex);

            var imageName = await this.AddImageAsync(imageStream);
            string thumbnailName = await this.AddThumbnailAsync(thumbnailStream);
            // The backing-data file is created empty, and SaveBackingData writes into it.
            var outputFileStream = await this.GetBackingDataStreamForWritingAsync(imageName);

            imdata.SaveBackingData(outputFileStream);

            return new string[] { imageName, thumbnailName };
        }



        /// <summary>
        /// Adds a complete image set to the photo library, writing the backing data
        /// directly to the file. Only saves the camera roll image NOT THE THUMBNAIL.
        /// </summary>
        /// <returns>The name of the image file saved</returns>
        async public Task<string> AddImageSetOnlyAsync(IImageData imdata, int coverIndex = 0)
        {
            // Same sequence as AddImageSetAsync without the thumbnail step; LastStoredFile still
            // moves to this image.
            Stream imageStream = imdata.ImageInMemoryStream(coverIndex);

            var imageName = await this.AddImageAsync(imageStream);
            var outputFileStream = await this.GetBackingDataStreamForWritingAsync(imageName);

            imdata.SaveBackingData(outputFileStream);

            return imageName;
        }
    }
}
