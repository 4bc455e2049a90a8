// Stand-in for the native HDR/panorama engine (a WinRT component on the phone). Plain behaviour,
// computed from what it is given:
// - Tracker: a viewfinder frame is read as its luminance plane, the first width*height bytes (the Y
//   of YCbCr). Each frame is compared with the previous one over a window of +-width/4, +-height/4
//   and the shift with the least mean absolute difference over the overlap is the move. The distance
//   runs the way the camera moves over the scene: a frame whose picture moved by (dx, dy) pixels
//   inside it (the camera moved by (-dx, -dy)) gives (-dx, -dy). RunTracker's distance adds up the
//   moves since the last CaptureTracker (or InitTracker), so it is the distance from the position
//   last taken, and a lens hands it to AddImageToStitcher as it is.
// - Stitcher: each added JPEG is kept with its distance, which (like the tracker's) is taken from the
//   image added before it, in pixels of the images, and runs the way the camera moved. RunStitcher
//   places each image at the sum of the distances so far, later images over earlier ones, on a canvas
//   covering them all, synchronously; progress is 100 once done. Focal length, direction and capture
//   size are not needed for this.
// - RunHDR: per-byte weighted average of the three buffers, favouring mid-tones; the merged data is
//   written into imageDataNormal in place, the caller's only way out for it.

using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace HDRPanoEngine
{
    public class CHDRPanoEngine
    {
        const int PreviewMaxSide = 640;

        int trackerWidth, trackerHeight;
        byte[] previousFrame;
        int trackedX, trackedY;

        readonly List<(byte[] Jpeg, int X, int Y)> stitchImages = new List<(byte[], int, int)>();
        byte[] stitchedImage, previewImage;
        int stitchProgress;

        public void InitTracker(int viewfinderWidth, int viewfinderHeight)
        {
            trackerWidth = viewfinderWidth;
            trackerHeight = viewfinderHeight;
            previousFrame = null;
            trackedX = trackedY = 0;
        }

        /// <summary>
        /// Gives the distance moved since the position last taken; false for the first frame.
        /// </summary>
        public bool RunTracker(byte[] imageData, out int distanceX, out int distanceY)
        {
            int w = trackerWidth, h = trackerHeight;
            if (imageData.Length < w * h)
                throw new ArgumentException("frame is smaller than the tracker's width*height", nameof(imageData));
            byte[] frame = new byte[w * h];
            Array.Copy(imageData, frame, frame.Length);
            byte[] previous = previousFrame;
            previousFrame = frame;
            if (previous == null || w == 0 || h == 0)
            {
                distanceX = distanceY = 0;
                return false;
            }
            int bestX = 0, bestY = 0;
            long bestSum = -1, bestCount = 1;
            for (int dy = -h / 4; dy <= h / 4; dy++)
                for (int dx = -w / 4; dx <= w / 4; dx++)
                {
                    long sum = 0, count = 0;
                    for (int y = Math.Max(0, dy); y < Math.Min(h, h + dy); y++)
                        for (int x = Math.Max(0, dx); x < Math.Min(w, w + dx); x++, count++)
                            sum += Math.Abs(frame[y * w + x] - previous[(y - dy) * w + x - dx]);
                    // Least mean difference; on a tie the smaller shift.
                    long diff = sum * bestCount - bestSum * count;
                    if (bestSum < 0 || diff < 0 || diff == 0 && Math.Abs(dx) + Math.Abs(dy) < Math.Abs(bestX) + Math.Abs(bestY))
                    {
                        bestSum = sum;
                        bestCount = count;
                        bestX = dx;
                        bestY = dy;
                    }
                }
            trackedX -= bestX;
            trackedY -= bestY;
            distanceX = trackedX;
            distanceY = trackedY;
            return true;
        }

        public bool CaptureTracker()
        {
            trackedX = trackedY = 0;
            return true;
        }

        public void InitStitcher(int captureWidth, int captureHeight, int focalLength, int direction)
        {
            DropStitch();
        }

        public void AddImageToStitcher(byte[] jpegData, int distanceX, int distanceY)
        {
            stitchImages.Add(((byte[])jpegData.Clone(), distanceX, distanceY));
        }

        /// <summary>
        /// Composes the added images; 0 on success, -1 when there is no image to stitch.
        /// </summary>
        public int RunStitcher()
        {
            if (stitchImages.Count == 0)
                return -1;
            var placed = new List<(ImageResult Image, int X, int Y)>();
            int x = 0, y = 0, minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (var added in stitchImages)
            {
                ImageResult image = ImageResult.FromMemory(added.Jpeg, StbImageSharp.ColorComponents.RedGreenBlue);
                x += added.X;
                y += added.Y;
                placed.Add((image, x, y));
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x + image.Width);
                maxY = Math.Max(maxY, y + image.Height);
            }
            int width = maxX - minX, height = maxY - minY;
            byte[] canvas = new byte[width * height * 3];
            foreach (var p in placed)
                for (int row = 0; row < p.Image.Height; row++)
                    Array.Copy(p.Image.Data, row * p.Image.Width * 3, canvas,
                        ((p.Y - minY + row) * width + p.X - minX) * 3, p.Image.Width * 3);
            stitchedImage = EncodeJpeg(canvas, width, height);
            // The preview: every step-th pixel, so that its longer side is at most PreviewMaxSide.
            int step = (Math.Max(width, height) + PreviewMaxSide - 1) / PreviewMaxSide;
            int pw = (width + step - 1) / step, ph = (height + step - 1) / step;
            byte[] preview = new byte[pw * ph * 3];
            for (int py = 0; py < ph; py++)
                for (int px = 0; px < pw; px++)
                    Array.Copy(canvas, (py * step * width + px * step) * 3, preview, (py * pw + px) * 3, 3);
            previewImage = EncodeJpeg(preview, pw, ph);
            stitchProgress = 100;
            return 0;
        }

        /// <summary>
        /// Progress of the stitch (100 once done); with cancel set, drops the images and the result.
        /// </summary>
        public int GetStitcherProgress(bool cancel, out bool previewAvailable)
        {
            if (cancel)
                DropStitch();
            previewAvailable = previewImage != null;
            return stitchProgress;
        }

        public byte[] GetPreviewImage()
        {
            return previewImage;
        }

        public byte[] GetStitchedImage()
        {
            return stitchedImage;
        }

        /// <summary>
        /// Merges the three exposures byte by byte, each weighted by how near it is to mid-grey, into
        /// imageDataNormal in place; the result has the input size. 0 on success, -1 when the buffers
        /// differ in length or the size is empty.
        /// </summary>
        public int RunHDR(byte[] imageDataNormal, byte[] imageDataUnder, byte[] imageDataOver, int inWidth, int inHeight,
            out int resultWidth, out int resultHeight)
        {
            resultWidth = resultHeight = 0;
            if (imageDataUnder.Length != imageDataNormal.Length || imageDataOver.Length != imageDataNormal.Length
                || inWidth <= 0 || inHeight <= 0)
                return -1;
            for (int i = 0; i < imageDataNormal.Length; i++)
            {
                int n = imageDataNormal[i], u = imageDataUnder[i], o = imageDataOver[i];
                int wn = 256 - Math.Abs(2 * n - 255), wu = 256 - Math.Abs(2 * u - 255), wo = 256 - Math.Abs(2 * o - 255);
                imageDataNormal[i] = (byte)((wn * n + wu * u + wo * o + (wn + wu + wo) / 2) / (wn + wu + wo));
            }
            resultWidth = inWidth;
            resultHeight = inHeight;
            return 0;
        }

        void DropStitch()
        {
            stitchImages.Clear();
            stitchedImage = previewImage = null;
            stitchProgress = 0;
        }

        static byte[] EncodeJpeg(byte[] rgb, int width, int height)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgb, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
                return stream.ToArray();
            }
        }
    }
}
