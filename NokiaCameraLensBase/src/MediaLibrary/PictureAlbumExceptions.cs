using System;

namespace Nokia.CameraLensBase.MediaLibrary
{
    /// <summary>
    /// Exception to throw if an image that has not been added to the library is being asked for a thumbnail.
    /// </summary>
    class PictureAlbumImageHasToBeAddedBeforeThumbnailException : Exception
    {
        /// <summary>
        /// The message passed here becomes Exception.Message; callers get no other detail about
        /// which image was asked for.
        /// </summary>
        public PictureAlbumImageHasToBeAddedBeforeThumbnailException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if an image that has not been added to the library is being asked for the backing data.
    /// </summary>
    class PictureAlbumImageHasToBeAddedBeforeBackingDataException : Exception
    {
        public PictureAlbumImageHasToBeAddedBeforeBackingDataException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if the album is empty and a latest picture is asked.
    /// </summary>
    class PictureAlbumEmptyException : Exception
    {
        /// <summary>
        /// Documented on IPictureAlbum.LatestFile as the result of asking an album with no
        /// pictures.
        /// </summary>
        public PictureAlbumEmptyException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if the image name is invalid
    /// </summary>
    class PictureAlbumImageNameInvalidException : Exception
    {
        public PictureAlbumImageNameInvalidException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if the image is not found in the album.
    /// </summary>
    class PictureAlbumImageNotFoundException : Exception
    {
        public PictureAlbumImageNotFoundException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if the image is not added to the album prior to querying for a thumbnail
    /// </summary>
    class PictureAlbumImageNotAddedException : Exception
    {
        public PictureAlbumImageNotAddedException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Exception to throw if the supplied file stream is null 
    /// </summary>
    class PictureAlbumNullFileStreamException : Exception
    {
        /// <summary>
        /// Documented on the Add methods of IPictureAlbum for a null stream argument.
        /// </summary>
        public PictureAlbumNullFileStreamException(string msg) : base(msg) { }
    }

}
