/*
 * Event data pairing a captured image stream with its thumbnail stream, both fixed at
 * construction.
 */
using System;
using System.IO;

namespace Nokia.CameraLensBase
{
    public class ImageCapturedEventArgs : EventArgs
    {
        public Stream ThumbnailStream { get; private set; }
        public Stream ImageStream { get; private set; }

        public ImageCapturedEventArgs(Stream image, Stream thumb)
        {
            ImageStream = image;
            this.ThumbnailStream = thumb;
        }
    }
}
