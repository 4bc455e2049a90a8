using System.IO;

namespace Nokia.CameraLensBase.MultiJpeg
{
    /// <summary>
    /// The images of a multi-image capture, handed in by the lens to be saved to a picture album.
    /// </summary>
    public interface IImageData
    {
        /// <summary>
        /// The full-size JPEG of the image at the index, readable from its start.
        /// </summary>
        Stream ImageInMemoryStream(int index);

        /// <summary>
        /// The thumbnail JPEG of the image at the index, readable from its start.
        /// </summary>
        Stream ThumbnailInMemoryStream(int index);

        /// <summary>
        /// Writes the data behind the image set into the given stream, then closes the stream; the
        /// album hands over the backing-data file's stream and does not close it.
        /// </summary>
        void SaveBackingData(Stream stream);
    }
}
