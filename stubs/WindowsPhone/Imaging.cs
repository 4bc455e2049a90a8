// Stand-in for the Windows Phone 8 platform: Silverlight bitmaps and the phone's JPEG helpers.
// Decoding is handed to StbImageSharp and encoding to StbImageWriteSharp; no codec is written here.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using ReadComponents = StbImageSharp.ColorComponents;
using WriteComponents = StbImageWriteSharp.ColorComponents;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }

        /// <summary>
        /// Decodes any image StbImageSharp reads (JPEG, PNG, BMP, ...) and takes its size.
        /// </summary>
        public virtual void SetSource(Stream streamSource)
        {
            var image = ImageResult.FromStream(streamSource, ReadComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public class BitmapImage : BitmapSource
    {
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>
        /// One 32-bit ARGB int per pixel, row after row (premultiplied on the phone; the JPEGs
        /// here are opaque, so it is plain ARGB).
        /// </summary>
        public int[] Pixels { get; private set; }
    }

    /// <summary>
    /// The phone's JPEG helpers for bitmaps. Both scale by nearest neighbour.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Decodes the JPEG and scales it to the bitmap's size. Throws on bytes that are no JPEG.
        /// </summary>
        public static void LoadJpeg(this WriteableBitmap bitmap, Stream source)
        {
            var bytes = new MemoryStream();
            source.CopyTo(bytes);
            byte[] data = bytes.ToArray();
            if (data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8)
            {
                throw new ArgumentException("The stream holds no JPEG.");
            }
            var image = ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha);
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int[] pixels = bitmap.Pixels;
            byte[] rgba = image.Data;
            for (int y = 0; y < height; y++)
            {
                int row = (int)((long)y * image.Height / height) * image.Width;
                for (int x = 0; x < width; x++)
                {
                    int i = (row + (int)((long)x * image.Width / width)) * 4;
                    pixels[y * width + x] = (rgba[i + 3] << 24) | (rgba[i] << 16) | (rgba[i + 1] << 8) | rgba[i + 2];
                }
            }
        }

        /// <summary>
        /// Scales the bitmap to targetWidth x targetHeight and encodes it as a JPEG of the given
        /// quality. The orientation is not used, as on the phone.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var rgb = new byte[targetWidth * targetHeight * 3];
            int[] pixels = bitmap.Pixels;
            for (int y = 0; y < targetHeight; y++)
            {
                int row = (int)((long)y * bitmap.PixelHeight / targetHeight) * bitmap.PixelWidth;
                for (int x = 0; x < targetWidth; x++)
                {
                    int pixel = pixels[row + (int)((long)x * bitmap.PixelWidth / targetWidth)];
                    int i = (y * targetWidth + x) * 3;
                    rgb[i] = (byte)(pixel >> 16);
                    rgb[i + 1] = (byte)(pixel >> 8);
                    rgb[i + 2] = (byte)pixel;
                }
            }
            new ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, WriteComponents.RedGreenBlue, targetStream, quality);
        }
    }
}
