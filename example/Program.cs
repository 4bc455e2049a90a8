/*
 * Opens the back camera at its smallest resolution, takes two shots gathered through the
 * ImageAvailable event, saves the first shot and its thumbnail into a picture album, then stitches
 * both shots and prints the size of the result. The camera is disposed before the album and
 * stitcher steps, which use only the streams already collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HDRPanoEngineWrapper;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.MediaLibrary;
using Windows.Phone.Media.Capture;

namespace Example
{
    /// <summary>
    /// Uses the library as a lens app would: two shots from the back camera, the first saved with
    /// its thumbnail into a picture album, both stitched into one panorama.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var shots = new List<ImageCapturedEventArgs>();
            var camera = new SingleShotCapture(CameraSensorLocation.Back);
            // Each shot reaches the list only through this handler, so shots[1] below needs both
            // Capture calls to have raised it.
            camera.ImageAvailable += (sender, e) => shots.Add(e);
            // The lists are ordered largest first, so the last entry is the smallest resolution.
            await camera.InitializeCamera(camera.captureResos.Length - 1);
            Console.WriteLine("Camera opened at {0}x{1}", camera.CaptureResolution.Width, camera.CaptureResolution.Height);
            await camera.Capture();
            await camera.Capture();
            camera.Dispose();

            var album = new PictureAlbum("example", "Example lens");
            // Both streams are rewound so the album reads them from their first byte.
            shots[0].ImageStream.Position = 0;
            shots[0].ThumbnailStream.Position = 0;
            string imageName = await album.AddImageAsync(shots[0].ImageStream);
            string thumbnailName = await album.AddThumbnailAsync(shots[0].ThumbnailStream);
            await album.RefreshAsync();
            Console.WriteLine("Saved {0} and {1} in album '{2}' ({3} image(s))", imageName, thumbnailName, album.AlbumName, album.ImageCount);

            var engine = new CHDRPanoEngineWrapper();
            int width = (int)camera.CaptureResolution.Width;
            int height = (int)camera.CaptureResolution.Height;
            engine.InitStitcher(width, height, 0, 0);
            // ToArray copies the whole buffer whatever the position, and the cast needs each
            // stream to be a MemoryStream.
            engine.AddImageToStitcher(((MemoryStream)shots[0].ImageStream).ToArray(), 0, 0);
            // The second shot is given a distance of half the capture width from the first one.
            engine.AddImageToStitcher(((MemoryStream)shots[1].ImageStream).ToArray(), width / 2, 0);
            engine.RunStitcher();
            bool previewAvailable;
            int progress = engine.GetStitcherProgress(out previewAvailable);
            byte[] stitched = engine.GetStitchedImage();
            // The size comes from the JPEG header alone, so the pixels are not decoded here.
            var info = StbImageSharp.ImageInfo.FromStream(new MemoryStream(stitched));
            Console.WriteLine("Stitched {0}%: a {1}x{2} JPEG of {3} bytes", progress, info.Value.Width, info.Value.Height, stitched.Length);
        }
    }
}
