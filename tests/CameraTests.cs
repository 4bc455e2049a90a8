/*
 * Tests a single-shot capture class and a video capture device with xUnit, using a fresh object in
 * each test. Most camera tests first open the back sensor at list index Vga through Opened. They
 * then check capture events, preview buffers, shutter sound, cancellation, autofocus, touch focus
 * and 3A locking. FocusEvents records focus statuses, and Info measures the JPEG streams that
 * events carry. VideoTests points CAMERALENS_STORAGE at a fresh temp folder, records a short clip
 * into an album's file, and parses that file's layout. Its Storage collection keeps it from
 * running in parallel with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nokia.CameraLensBase;
using Nokia.CameraLensBase.Capturing;
using Nokia.CameraLensBase.Device;
using Nokia.CameraLensBase.MediaLibrary;
using StbImageSharp;
using Windows.Phone.Media.Capture;
using Xunit;
using Point = System.Windows.Point;
using Size = Windows.Foundation.Size;

namespace CameraLens.Tests
{
    public class CameraTests
    {
        // 640x480 in the back sensor's list, largest first; small, so encoding stays fast.
        const int Vga = 4;

        /// <summary>
        /// InitializeCamera must finish before any capture or focus call; a later test shows that
        /// Capture throws CameraDeviceNotCreatedException without it.
        /// </summary>
        static async Task<SingleShotCapture> Opened()
        {
            var camera = new SingleShotCapture(CameraSensorLocation.Back);
            await camera.InitializeCamera(Vga);
            return camera;
        }

        /// <summary>
        /// Only statuses raised after this subscription are recorded, so a test subscribes at the
        /// point from which it wants events counted.
        /// </summary>
        static List<AutoFocusEventArgs.FocusStatus> FocusEvents(SingleShotCapture camera)
        {
            var events = new List<AutoFocusEventArgs.FocusStatus>();
            camera.AutoFocusChanged += (s, e) => events.Add(e.Status);
            return events;
        }

        /// <summary>
        /// ToArray copies all of the event stream's bytes whatever its position, so reading never
        /// moves the original stream. The cast fails for any stream that is not a MemoryStream, and
        /// Value throws when the bytes are not a recognised image.
        /// </summary>
        static ImageInfo Info(Stream stream)
        {
            return ImageInfo.FromStream(new MemoryStream(((MemoryStream)stream).ToArray())).Value;
        }

        [Fact]
        public async Task CaptureGivesAJpegOfTheResolutionAndAThumbnailThenCompletes()
        {
            var camera = new SingleShotCapture(CameraSensorLocation.Back);
            // The resolution list must be ordered by area, largest first, because Vga is an index
            // into that order.
            Assert.Equal(camera.captureResos.OrderByDescending(r => r.Width * r.Height), camera.captureResos);
            var events = new List<string>();
            camera.CameraInitialized += (s, e) => events.Add("initialized");
            camera.ImageAvailable += (s, e) =>
            {
                var image = Info(e.ImageStream);
                var thumb = Info(e.ThumbnailStream);
                events.Add($"image {image.Width}x{image.Height} thumb {thumb.Width}x{thumb.Height}");
            };
            camera.CaptureCompleted += (s, e) => events.Add("completed");

            await camera.InitializeCamera(Vga);
            Assert.True(camera.ReadyToCapture);
            await camera.Capture();
            await camera.Capture();

            // Each capture adds its image line and then "completed". The thumbnail is a quarter of
            // the image each way (640/4=160, 480/4=120), and "initialized" appears once, before
            // both shots.
            var shot = new[] { "image 640x480 thumb 160x120", "completed" };
            Assert.Equal(new[] { "initialized" }.Concat(shot).Concat(shot), events);
        }

        [Fact]
        public async Task CaptureWithoutAnOpenDeviceThrows()
        {
            var camera = new SingleShotCapture(CameraSensorLocation.Back);
            // Capture is passed as a method group, so the call runs inside ThrowsAsync.
            await Assert.ThrowsAsync<CameraDeviceNotCreatedException>(camera.Capture);

            await camera.InitializeCamera(Vga);
            // The device is kept before Dispose so the test can show that disposing the capture
            // object also disposes the device. After that, Capture throws the same exception it
            // threw before initialization.
            var device = camera.PhotoCam;
            camera.Dispose();
            Assert.False(camera.DeviceOpened);
            Assert.Throws<ObjectDisposedException>(() => device.GetProperty(KnownCameraPhotoProperties.FlashMode));
            await Assert.ThrowsAsync<CameraDeviceNotCreatedException>(camera.Capture);
        }

        [Fact]
        public async Task PreviewBufferIsFilledAtThePreviewSizeOfTheCapturesAspectRatio()
        {
            var camera = await Opened();
            // The 640x480 capture is 4:3, so the preview takes the 1024x768 size of that ratio.
            Assert.Equal(new Size(1024, 768), camera.PreviewResolution);
            // The buffer holds a 1024*768 Y plane followed by half as many chroma bytes, 1179648
            // bytes in all. The luma part must hold some non-zero byte, and every chroma byte must
            // be non-zero.
            var pixels = new byte[1024 * 768 * 3 / 2];
            camera.GetPreviewBufferYCbCr(ref pixels);
            Assert.Contains(pixels.Take(1024 * 768), p => p != 0);
            Assert.All(pixels.Skip(1024 * 768), p => Assert.NotEqual(0, p));
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        public async Task ShutterSoundFollowsTheRegionElseTheUser(bool region, bool user, bool expected)
        {
            // The region requirement turns the sound on even though the user has disabled it; with
            // both false it stays off.
            var camera = await Opened();
            camera.SetProperty(KnownCameraGeneralProperties.IsShutterSoundRequiredForRegion, region);
            camera.SetProperty(KnownCameraGeneralProperties.IsShutterSoundEnabledByUser, user);
            Assert.Equal(expected, camera.PlayShutterSound);
        }

        [Fact]
        public async Task CancelStopsTheCaptureAndTheNextOneStillWorks()
        {
            var camera = await Opened();
            var images = 0;
            camera.ImageAvailable += (s, e) => images++;
            // Capture is started but not awaited, so Cancel runs while it is pending. ThrowsAsync
            // demands exactly TaskCanceledException, no image may arrive, and the next capture
            // still delivers one.
            var capture = camera.Capture();
            camera.Cancel();
            await Assert.ThrowsAsync<TaskCanceledException>(() => capture);
            Assert.Equal(0, images);

            await camera.Capture();
            Assert.Equal(1, images);
        }

        [Fact]
        public async Task AutoFocusRunsThenFocuses()
        {
            var camera = await Opened();
            var events = FocusEvents(camera);
            Assert.True(await camera.RunAutoFocus());
            // Plain autofocus reports Running and then Focused, and it leaves no focus region set.
            Assert.Equal(new[] { AutoFocusEventArgs.FocusStatus.Running, AutoFocusEventArgs.FocusStatus.Focused }, events);
            Assert.Null(camera.PhotoCam.FocusRegion);
        }

        [Theory]
        [InlineData(0.25, 0.25, 226, 162)]
        [InlineData(0.05, 0.05, 0, 0)]
        [InlineData(1, 1, 964, 708)]
        public async Task TouchFocusPutsTheRegionAroundThePointInsideThePreview(double fx, double fy, double left, double top)
        {
            // The 1024x768 preview spans the screen, whatever its orientation.
            var camera = await Opened();
            // The focus region is 60x60 in preview coordinates. At 0.25 the point maps to (256,
            // 192), which gives left 256-30=226 and top 192-30=162. At the far corner the region
            // is held inside the preview at 1024-60=964 and 768-60=708, and near the origin it
            // sits at (0, 0).
            await camera.DoTouchAutoFocus(new Point(fx * Screen.Width, fy * Screen.Height));
            Assert.Equal(new Windows.Foundation.Rect(left, top, 60, 60), camera.PhotoCam.FocusRegion);
        }

        [Fact]
        public async Task FocusWhileFocusingReturnsFalseWithoutEvents()
        {
            var camera = await Opened();
            // The first focus is left running and events are recorded only from here on. The
            // refused second call must raise none, and the first call still ends true.
            var first = camera.RunAutoFocus();
            var events = FocusEvents(camera);
            Assert.False(await camera.RunAutoFocus());
            Assert.Empty(events);
            Assert.True(await first);
        }

        [Fact]
        public async Task FocusAnd3ALockLocksAndUnlock3AUnlocks()
        {
            var camera = await Opened();
            // Awaiting the focus completes the lock, and Unlock3A releases it.
            await camera.FocusAnd3ALock();
            Assert.True(camera.Is3ALocked());
            camera.Unlock3A();
            Assert.False(camera.Is3ALocked());
        }

        [Fact]
        public async Task CancelledFocusIsUnfocusedAndDoesNotLock()
        {
            var camera = await Opened();
            var events = FocusEvents(camera);
            // Cancelling while the focus runs makes its last status Unfocused and leaves 3A
            // unlocked. The awaited task still completes without throwing.
            var focus = camera.FocusAnd3ALock();
            camera.CancelAutoFocus();
            await focus;
            Assert.Equal(AutoFocusEventArgs.FocusStatus.Unfocused, events.Last());
            Assert.False(camera.Is3ALocked());
        }

        [Fact]
        public async Task AutoFocusLock3ACaptureFocusesLocksAndCaptures()
        {
            var camera = await Opened();
            var events = FocusEvents(camera);
            // AutoFocusLock3ACapture is not awaited, so the image event signals completion and
            // TrySetResult ignores any later images. The result is true only if 3A is still locked
            // and the image is non-empty. WaitAsync fails the test after ten seconds instead of
            // letting it hang.
            var completed = new TaskCompletionSource<bool>();
            camera.ImageAvailable += (s, e) => completed.TrySetResult(camera.Is3ALocked() && e.ImageStream.Length > 0);
            camera.AutoFocusLock3ACapture();
            Assert.True(await completed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(AutoFocusEventArgs.FocusStatus.Focused, events.Last());
        }

        [Fact]
        public void HighestResolutionForAnAspectRatioIsTakenFromTheDeviceList()
        {
            var list = new SingleShotCapture(CameraSensorLocation.Back).captureResos;
            // The largest 16:9 entry in the back sensor's list is 3552x2000. There is no 1:1
            // entry, so the default Size of 0x0 comes back.
            Assert.Equal(new Size(3552, 2000), SingleShotCapture.GetHighestResolutionForAspectRatio(list, 16.0 / 9));
            Assert.Equal(new Size(), SingleShotCapture.GetHighestResolutionForAspectRatio(list, 1));
        }

        [Fact]
        public void AspectRatiosAreSimilarWithinOnePercent()
        {
            // 16/9 is about 1.7778. 1.77 lies about 0.4% away and passes; 1.75 lies about 1.6%
            // away and fails.
            Assert.True(SingleShotCapture.AreAspectRatiosSimilar(1.77, 16.0 / 9));
            Assert.False(SingleShotCapture.AreAspectRatiosSimilar(1.75, 16.0 / 9));
        }
    }

    [Collection("Storage")]
    public class VideoTests
    {
        [Fact]
        public async Task VideoIsRecordedIntoTheAlbumsFile()
        {
            // Each run gets its own folder. The environment variable is process-wide, which is why
            // this class shares the Storage collection.
            var root = Path.Combine(Path.GetTempPath(), "CameraLensVideo" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("CAMERALENS_STORAGE", root);
            var album = new PictureAlbum("Lens");
            var camera = new NokiaVideoCaptureDevice(CameraSensorLocation.Back);
            var desc = await album.InitializeSavingVideoAsync();
            // The album's descriptor supplies the stream the camera records into, and it is set as
            // the sink before the camera is initialized.
            camera.SetSink(desc.stream);
            await camera.InitializeCamera();
            await camera.Capture();
            // The pause lets frames be recorded, and the checks below need at least two.
            await Task.Delay(150);
            await camera.FinilizeCapture();
            await album.FinilizeSavingVideoAsync(desc);
            desc.Dispose();
            camera.Dispose();

            // Exactly one .mp4 must exist anywhere under the root. Its name is WP_, eight digits,
            // three two-digit groups and the album name Lens.
            var file = Assert.Single(Directory.GetFiles(root, "*.mp4", SearchOption.AllDirectories));
            Assert.Matches(@"^WP_\d{8}_\d{2}_\d{2}_\d{2}_Lens\.mp4$", Path.GetFileName(file));
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // The file holds a seven-character tag, then width and height, then for each frame
                // an 'F', its index counting up from 0 and 68 skipped bytes. The first character
                // that is not 'F' ends the list. The frame count follows it, must match the frames
                // read, and must end the file.
                Assert.Equal("WPVIDEO", new string(reader.ReadChars(7)));
                Assert.Equal(new[] { 640, 480 }, new[] { reader.ReadInt32(), reader.ReadInt32() });
                int frames = 0;
                while (reader.ReadChar() == 'F')
                {
                    Assert.Equal(frames++, reader.ReadInt32());
                    reader.ReadBytes(4 + 64);
                }
                Assert.Equal(frames, reader.ReadInt32());
                Assert.True(frames >= 2);
                Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
            }
            Directory.Delete(root, true);
        }
    }
}
