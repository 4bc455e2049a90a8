using System;
using System.IO;
using System.Threading.Tasks;

using Windows.Storage;
using Nokia.CameraLensBase.MultiJpeg;

namespace Nokia.CameraLensBase.MediaLibrary
{
    /// <summary>
    /// An interface for a Picture Album. Normally camera lenses saves their images to the Windows Phone
    /// default media library. However when Multiple Normal lenses are used together, all images are saved
    /// to a single, private media library. This interface is there to abstract this kind of use case.
    /// </summary>
    public interface IPictureAlbum
    {
        /// <summary>
        /// Event is raised when the albumn is refreshed
        /// </summary>
        event EventHandler AlbumRefreshed;

        /// <summary>
        /// Event is raised when the albumn is deleted
        /// </summary>
        event EventHandler AlbumDeleted;

        /// <summary>
        /// Event is raised when to an image is saved
        /// </summary>
        event EventHandler ImageSaved;

        /// <summary>
        /// Event is raised when a thumbnail is saved
        /// </summary>
        event EventHandler ThumbnailSaved;

        /// <summary>
        /// Event is raised when backing data is saved
        /// </summary>
        event EventHandler BackingDataSaved;

        /// <summary>
        /// Represents the number of images in this albumn
        /// </summary>
        int ImageCount { get; }

        /// <summary>
        /// Refresh the albumn
        /// </summary>
        /// <returns></returns>
        Task RefreshAsync();

        /// <summary>
        /// Will return a full resolution picture
        /// </summary>
        /// <param name="name">the name of the image as stored by <see cref="AddImageAsync(System.IO.Stream)"/>, not a filename</param>
        /// <returns>A task which has a stream to the full resolution picture</returns>
        /// <exception cref="PictureAlbumImageNotFoundException">If image not found in the albumn</exception>
        /// <exception cref="PictureAlbumImageNameInvalidException">If the name given as invalid</exception>
        /// <remarks>Caller is responsible for disposing the stream given back</remarks>
        Task<Stream> GetImageAsync(string name);

        /// <summary>
        /// Will return a thumbnail for an image
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        /// <exception cref="PictureAlbumImageNotFoundException">If image not found in the albumn</exception>
        /// <exception cref="PictureAlbumImageNameInvalidException">If the name given as invalid</exception>
        /// <param name="imageName">The image's name as stored by <see cref="AddImageAsync(System.IO.Stream)"/>, not a filename</param>
        /// <returns>A task which has a stream to a thumbnail of the image</returns>
        /// <exception cref="PictureAlbumImageHasToBeAddedBeforeThumbnailException">If the image has not been added to the album
        /// before calling GetThumbnail</exception>
        /// <exception cref="PictureAlbumImageNotFoundException">If image not found in the albumn</exception>
        /// <exception cref="PictureAlbumImageNameInvalidException">If the name given as invalid</exception>
        /// <remarks>Caller is responsible for disposing the stream given back</remarks>
        Task<Stream> GetThumbnailAsync(string imageName);

        /// <summary>
        /// Will return the app defined data associated with the image, or null if none has been saved.
        /// </summary>
        /// <param name="imageName">The image's name as stored by <see cref="AddImageAsync(System.IO.Stream)"/>, not a filename</param>
        /// <returns>A task which has a stream to the app defined data for an image, or null if none has been saved</returns>
        /// <exception cref="PictureAlbumImageHasToBeAddedBeforeBackingDataException">If the image has not been added to the album
        /// before calling GetBackingData</exception>
        /// <exception cref="PictureAlbumImageNotFoundException">If image not found in the albumn</exception>
        /// <exception cref="PictureAlbumImageNameInvalidException">If the name given as invalid</exception>
        /// <remarks>Caller is responsible for disposing the stream give back</remarks>
        Task<Stream> GetBackingDataAsync(string imageName);


        /// <summary>
        /// Returns a StorageFile that contains the latest picture taken in the picture album
        /// </summary>
        /// <returns>A task, which has a storage file containing the latest picture taken in the picture album</returns>
        /// <exception cref="PictureAlbumEmptyException">If the Album doesn't contain any pictures</exception>
        Task<StorageFile> LatestFile();

        /// <summary>
        /// Will return a created file
        /// </summary>
        /// <param name="name">the name of the image as stored by <see cref="AddImageAsync(System.IO.Stream)"/>, not a filename</param>
        /// <returns></returns>
        /// <exception cref="PictureAlbumImageNotFoundException">If image not found in the albumn</exception>
        Task<Stream> GetFileAsync(string name);

        /// <summary>
        /// Return the name that is used by this extended album type to associate backing data with an image name.
        /// </summary>
        /// <param name="name">The image's name as stored by <see cref="AddImageAsync(System.IO.Stream)"/></param>
        /// <returns>The name that should be shown/used in situations where the picture is accessed via a different model, eg the windows picture/camera rolls</returns>
        string GetBackingDataNameForImageName(string name);


        /// <summary>
        /// Return the name that is used by this extended album type to associate backing data with an image name.
        /// </summary>
        /// <param name="name">The image's name as stored by <see cref="AddImageAsync(System.IO.Stream)"/></param>
        /// <returns>The name that should be shown/used in situations where the picture is accessed via a different model, eg the windows picture/camera rolls</returns>
        string GetThumbnailNameForImageName(string name);

        /// <summary>
        /// Adds an image to the picture albumn.
        /// </summary>
        /// <param name="img">An open stream that is seekable to the image contents</param>
        /// <returns>A task which has the name associated with the saved image as it's result</returns>
        /// <exception cref="PictureAlbumNullFileStreamException">If stream is null</exception>
        Task<string> AddImageAsync(Stream img);

        /// <summary>
        /// Adds a thumbnail to the picture albumn for the image that you have just captured
        /// </summary>
        /// <param name="img">An open stream that is seekable to the image contents</param>
        /// <returns>A task with the name associated with the saved thumbnail as it's result</returns>
        /// <exception cref="PictureAlbumNullFileStreamException">If stream is null</exception>
        Task<string> AddThumbnailAsync(Stream img);

        /// <summary>
        /// If you just added an image and have <b>no thumbnail to associate with that image</b>, use this method
        /// in order to have one created for you.
        /// </summary>
        /// <param name="imdata">MultiJpeg interface</param>
        /// <param name="coverImageIndex">index in multiJpg images</param>
        /// <returns>Name for corresponding image</returns>
        Task<String[]> AddImageSetAsync(IImageData imdata, Int32 coverImageIndex = 0);

        /// <summary>
        /// If you just added an image and have no thumbnail to associate with that image, use this method
        /// in order to have one created for you.
        /// </summary>
        /// <param name="imdata">MultiJpeg interface</param>
        /// <param name="coverImageIndex">index in multiJpg images</param>
        /// <returns>Name for corresponding image</returns>
        Task<String> AddImageSetOnlyAsync(IImageData imdata, Int32 coverImageIndex = 0);

        /// <summary>
        /// Adds an image to the picture albumn.
        /// </summary>
        /// <param name="data">An open stream that is seekable to the image contents</param>
        /// <returns>A task which has the name associated with the saved image as it's result</returns>
        /// <exception cref="PictureAlbumNullFileStreamException">If stream is null</exception>
        Task<string> AddBackingDataAsync(Stream data);

        /// <summary>
        /// Finishes the "transaction" of adding the parts of an image i.e. it's image itself, backing data and a
        /// thumbnail. This must be called before <see cref="RefreshAsync"/> is called. Failure to do so may result
        /// in the image / thumbnail on your pictures hub getting out of sync.
        /// </summary>
        void AddComplete();

        /// <summary>
        /// Replaces existing image on the disk
        /// </summary>
        /// <param name="img">An open stream that is seekable to the image contents</param>
        /// <param name="imageName">The name of the image that you wish to replace</param>
        /// <returns>Task with no return value</returns>
        Task ReplaceImageAsync(Stream img, string imageName);

        /// <summary>
        /// Replaces existing thumbnail on the disk
        /// </summary>
        /// <param name="img">An open stream that is seekable to the image contents</param>
        /// <param name="imageName">The name of the image that you wish replace the thumbnail for</param>
        /// <returns>Task with no return value</returns>
        Task ReplaceThumbnailAsync(Stream img, string imageName);

        /// <summary>
        /// Replaces existing backing data on the disk
        /// </summary>
        /// <param name="data">An open stream that is seekable to the image contents</param>
        /// <param name="imageName">The name of the image that you wish replace the backing data for</param>
        /// <returns>Task with no return value</returns>
        Task ReplaceBackingDataAsync(Stream data, string imageName);
    }
}
