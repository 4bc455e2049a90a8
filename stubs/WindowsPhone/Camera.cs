// Stand-in for the Windows Phone 8 platform: the camera of Windows.Phone.Media.Capture. A device,
// so it is not rebuilt: its behaviour is a plain stand-in. Each sensor has fixed resolution lists;
// a capture writes a JPEG of a test pattern at the capture resolution and a small thumbnail, the
// preview buffer holds a moving YCbCr pattern, and a recording writes a header, frame records and
// a trailer to its stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StbImageWriteSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation
    {
        Back = 0,
        Front = 1,
    }

    public enum CameraFocusStatus
    {
        NotLocked = 0,
        Locked = 1,
    }

    [Flags]
    public enum AutoFocusParameters
    {
        None = 0,
        Focus = 1,
        Exposure = 2,
        WhiteBalance = 4,
    }

    public enum FlashState
    {
        Off = 0,
        On = 1,
        Auto = 2,
    }

    public static class KnownCameraGeneralProperties
    {
        public static readonly Guid IsShutterSoundRequiredForRegion = new Guid("0c9e8c16-3a6d-4b0f-8c24-5d1b0ee1a001");
        public static readonly Guid IsShutterSoundEnabledByUser = new Guid("0c9e8c16-3a6d-4b0f-8c24-5d1b0ee1a002");
        public static readonly Guid PlayShutterSoundOnCapture = new Guid("0c9e8c16-3a6d-4b0f-8c24-5d1b0ee1a003");
    }

    public static class KnownCameraPhotoProperties
    {
        public static readonly Guid LockedAutoFocusParameters = new Guid("0c9e8c16-3a6d-4b0f-8c24-5d1b0ee1a101");
        public static readonly Guid FlashMode = new Guid("0c9e8c16-3a6d-4b0f-8c24-5d1b0ee1a102");
    }

    public class CameraCaptureFrame
    {
        public IOutputStream CaptureStream { get; set; }

        public IOutputStream ThumbnailStream { get; set; }
    }

    public class CameraCaptureSequence
    {
        /// <summary>
        /// Width of the thumbnail JPEG; its height keeps the capture's aspect ratio.
        /// </summary>
        private const int ThumbnailWidth = 160;

        private readonly PhotoCaptureDevice device;

        internal CameraCaptureSequence(PhotoCaptureDevice device, uint numberOfFrames)
        {
            this.device = device;
            Frames = Enumerable.Range(0, (int)numberOfFrames).Select(i => new CameraCaptureFrame()).ToList();
        }

        public IReadOnlyList<CameraCaptureFrame> Frames { get; internal set; }

        internal bool Prepared { get; set; }

        public event TypedEventHandler<CameraCaptureSequence, object> BuffersAvailable;

        /// <summary>
        /// After a short exposure, encodes each frame; a cancel before the streams are written
        /// leaves them untouched and raises nothing.
        /// </summary>
        public IAsyncAction StartCaptureAsync()
        {
            if (!Prepared)
            {
                throw new InvalidOperationException("The capture sequence is not prepared.");
            }
            var size = device.CaptureResolution;
            return new AsyncOperation<bool>(token => Task.Run(async () =>
            {
                await Task.Delay(30, token);
                int width = (int)size.Width, height = (int)size.Height;
                byte[] image = Jpeg.Encode(width, height);
                byte[] thumbnail = Jpeg.Encode(ThumbnailWidth, Math.Max(1, ThumbnailWidth * height / width));
                token.ThrowIfCancellationRequested();
                foreach (var frame in Frames)
                {
                    frame.CaptureStream.AsStream().Write(image, 0, image.Length);
                    frame.ThumbnailStream.AsStream().Write(thumbnail, 0, thumbnail.Length);
                }
                BuffersAvailable?.Invoke(this, null);
                return true;
            }, token));
        }
    }

    /// <summary>
    /// The test pattern the camera sees, as JPEG.
    /// </summary>
    internal static class Jpeg
    {
        public static byte[] Encode(int width, int height)
        {
            byte[] rgb = new byte[width * height * 3];
            for (int y = 0, i = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++, i += 3)
                {
                    rgb[i] = (byte)(255 * x / width);
                    rgb[i + 1] = (byte)(255 * y / height);
                    rgb[i + 2] = 128;
                }
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, 90);
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// A camera sensor opened at a capture resolution. Its resolution lists are in the device's
    /// own order, not sorted.
    /// </summary>
    public class PhotoCaptureDevice : IDisposable
    {
        private static readonly Size[] BackCapture =
        {
            new Size(3552, 2000), new Size(3264, 2448), new Size(1920, 1080), new Size(2048, 1536),
            new Size(640, 360), new Size(640, 480),
        };
        private static readonly Size[] BackPreview =
        {
            new Size(640, 480), new Size(800, 448), new Size(1024, 768), new Size(1280, 720),
        };
        private static readonly Size[] FrontCapture =
        {
            new Size(1280, 960), new Size(1280, 720), new Size(640, 480), new Size(640, 360),
        };
        private static readonly Size[] FrontPreview =
        {
            new Size(640, 480), new Size(640, 360),
        };

        private readonly Dictionary<Guid, object> properties = new Dictionary<Guid, object>
        {
            { KnownCameraGeneralProperties.IsShutterSoundRequiredForRegion, false },
            { KnownCameraGeneralProperties.IsShutterSoundEnabledByUser, true },
            { KnownCameraGeneralProperties.PlayShutterSoundOnCapture, true },
            { KnownCameraPhotoProperties.LockedAutoFocusParameters, AutoFocusParameters.None },
            { KnownCameraPhotoProperties.FlashMode, FlashState.Auto },
        };
        private bool disposed;
        private int previewFrame;

        private PhotoCaptureDevice(CameraSensorLocation sensor, Size captureResolution)
        {
            CaptureResolution = captureResolution;
            // The preview is the largest one of the capture's aspect ratio, else the first listed.
            var ratio = captureResolution.Width / captureResolution.Height;
            var previews = GetAvailablePreviewResolutions(sensor);
            PreviewResolution = previews
                .Where(p => Math.Abs(p.Width / p.Height / ratio - 1) <= 0.01)
                .OrderByDescending(p => p.Width * p.Height)
                .DefaultIfEmpty(previews[0])
                .First();
        }

        public static IReadOnlyList<Size> GetAvailablePreviewResolutions(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back ? BackPreview : FrontPreview;
        }

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back ? BackCapture : FrontCapture;
        }

        public static IAsyncOperation<PhotoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            return AsyncOperation<PhotoCaptureDevice>.FromResult(new PhotoCaptureDevice(sensor, initialResolution));
        }

        public Size CaptureResolution { get; private set; }

        public Size PreviewResolution { get; private set; }

        public Rect? FocusRegion { get; set; }

        /// <summary>
        /// A property the device does not know reads as null.
        /// </summary>
        public object GetProperty(Guid propertyId)
        {
            CheckOpen();
            object value;
            return properties.TryGetValue(propertyId, out value) ? value : null;
        }

        public void SetProperty(Guid propertyId, object value)
        {
            CheckOpen();
            properties[propertyId] = value;
        }

        /// <summary>
        /// Fills the buffer with one preview frame in YCbCr 4:2:0: the luma plane, then Cb and Cr
        /// interleaved at half resolution. The luma pattern moves one pixel each frame.
        /// </summary>
        public void GetPreviewBufferYCbCr(byte[] pixels)
        {
            CheckOpen();
            int width = (int)PreviewResolution.Width, height = (int)PreviewResolution.Height;
            if (pixels.Length < width * height * 3 / 2)
            {
                throw new ArgumentException("The buffer is smaller than a preview frame.");
            }
            int shift = previewFrame++;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = (byte)((x + shift) ^ y);
                }
            }
            for (int i = width * height; i < width * height * 3 / 2; i += 2)
            {
                pixels[i] = 112;
                pixels[i + 1] = 144;
            }
        }

        /// <summary>
        /// Focusing takes a short while, during which Cancel stops it.
        /// </summary>
        public IAsyncOperation<CameraFocusStatus> FocusAsync()
        {
            CheckOpen();
            return new AsyncOperation<CameraFocusStatus>(async token =>
            {
                await Task.Delay(50, token);
                return CameraFocusStatus.Locked;
            });
        }

        public CameraCaptureSequence CreateCaptureSequence(uint numberOfFrames)
        {
            CheckOpen();
            return new CameraCaptureSequence(this, numberOfFrames);
        }

        public IAsyncAction PrepareCaptureSequenceAsync(CameraCaptureSequence sequence)
        {
            CheckOpen();
            sequence.Prepared = true;
            return AsyncOperation<bool>.FromResult(true);
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void CheckOpen()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PhotoCaptureDevice));
            }
        }
    }

    /// <summary>
    /// Records into a stream: a header "WPVIDEO" with width and height (Int32 each), then a frame
    /// record every 33 ms ('F', Int32 index, Int32 milliseconds, 64 bytes of picture), and on stop
    /// a trailer ('E', Int32 frame count).
    /// </summary>
    public class AudioVideoCaptureDevice : IDisposable
    {
        private static readonly Size[] BackCapture =
        {
            new Size(1920, 1080), new Size(1280, 720), new Size(640, 480),
        };
        private static readonly Size[] FrontCapture =
        {
            new Size(1280, 720), new Size(640, 480),
        };

        private readonly Dictionary<Guid, object> properties = new Dictionary<Guid, object>();
        private CancellationTokenSource recording;
        private Task<int> recorder;
        private BinaryWriter writer;

        private AudioVideoCaptureDevice(CameraSensorLocation sensor, Size captureResolution)
        {
            CaptureResolution = captureResolution;
        }

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back ? BackCapture : FrontCapture;
        }

        public static IAsyncOperation<AudioVideoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            return AsyncOperation<AudioVideoCaptureDevice>.FromResult(new AudioVideoCaptureDevice(sensor, initialResolution));
        }

        public Size CaptureResolution { get; private set; }

        public void SetProperty(Guid propertyId, object value)
        {
            properties[propertyId] = value;
        }

        /// <summary>
        /// Completes once the header and the first frame are written; frames follow until
        /// StopRecordingAsync.
        /// </summary>
        public IAsyncAction StartRecordingToStreamAsync(IRandomAccessStream stream)
        {
            if (recorder != null)
            {
                throw new InvalidOperationException("The device is already recording.");
            }
            writer = new BinaryWriter(stream.AsStream(), System.Text.Encoding.ASCII, true);
            writer.Write("WPVIDEO".ToCharArray());
            writer.Write((int)CaptureResolution.Width);
            writer.Write((int)CaptureResolution.Height);
            WriteFrame(0, 0);
            recording = new CancellationTokenSource();
            recorder = Record(recording.Token);
            return AsyncOperation<bool>.FromResult(true);
        }

        public IAsyncAction StopRecordingAsync()
        {
            return new AsyncOperation<bool>(async token =>
            {
                if (recorder == null)
                {
                    throw new InvalidOperationException("The device is not recording.");
                }
                recording.Cancel();
                int frames = await recorder;
                recorder = null;
                writer.Write('E');
                writer.Write(frames);
                writer.Flush();
                return true;
            });
        }

        /// <summary>
        /// Writes a frame every 33 ms until cancelled; gives the number of frames written.
        /// </summary>
        private async Task<int> Record(CancellationToken token)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int index = 1;
            while (true)
            {
                try
                {
                    await Task.Delay(33, token);
                }
                catch (TaskCanceledException)
                {
                    return index;
                }
                WriteFrame(index++, (int)clock.ElapsedMilliseconds);
            }
        }

        private void WriteFrame(int index, int milliseconds)
        {
            writer.Write('F');
            writer.Write(index);
            writer.Write(milliseconds);
            writer.Write(Enumerable.Range(0, 64).Select(i => (byte)(i + index)).ToArray());
        }

        /// <summary>
        /// Ends a recording that is still running, without its trailer.
        /// </summary>
        public void Dispose()
        {
            recording?.Cancel();
            recorder = null;
        }
    }
}
