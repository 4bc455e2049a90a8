using System;

namespace Nokia.CameraLensBase.MultiJpeg
{
    /// <summary>
    /// Carries an image read from a multi image, with its index, to the ImageFetched handlers.
    /// </summary>
    public class MultiImageEventArgs : EventArgs
    {
        public byte[] ImageBuffer { get; private set; }
        public int Index { get; private set; }

        public MultiImageEventArgs(byte[] imageBuffer, int index)
        {
            ImageBuffer = imageBuffer;
            Index = index;
        }
    }
}
