using System;

namespace Nokia.CameraLensBase.WinPRTWrappers
{
    /// <summary>
    /// Pixel operations on 32-bit ARGB pixel arrays, stored row after row.
    /// </summary>
    public class ImageProcessingAlgorithms
    {
        private static ImageProcessingAlgorithms instancePointer = null;

        private ImageProcessingAlgorithms()
        {
        }

        public static ImageProcessingAlgorithms Instance()
        {
            if (instancePointer == null)
            {
                instancePointer = new ImageProcessingAlgorithms();
            }
            return instancePointer;
        }

        /// <summary>
        /// Copies the width x height block that starts at srcX, srcY in the source into the
        /// destination at dstX, dstY; the rest of the destination is left as it was.
        /// </summary>
        public void Copy(ref int[] source, int sourceWidth, int sourceHeight, int sourceX, int sourceY,
            ref int[] destination, int destinationWidth, int destinationHeight, int destinationX, int destinationY,
            int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                Array.Copy(source, (sourceY + row) * sourceWidth + sourceX,
                           destination, (destinationY + row) * destinationWidth + destinationX, width);
            }
        }
    }
}
