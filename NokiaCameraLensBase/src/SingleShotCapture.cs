/*
 * Wraps a Windows Phone PhotoCaptureDevice to take one photo at a time through a one-frame capture
 * sequence. The constructor records the sensor's preview and capture resolutions, largest first;
 * the base class opens the device through OpenDevice and OnDeviceOpen. A capture builds the
 * sequence on first use with its frame writing into in-memory streams, optionally focuses and
 * locks 3A, then starts it. When the camera signals BuffersAvailable the streams go to
 * ImageAvailable, the sequence is discarded for rebuilding, and CaptureCompleted fires. Autofocus
 * can also run alone or from a screen tap mapped to a square region in preview pixels.
 */
using Microsoft.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Windows.Foundation;
using Windows.Phone.Media.Capture;
using Nokia.CameraLensBase.Capturing;
using Nokia.CameraLensBase.Device;
using Point = System.Windows.Point;
using Size = Windows.Foundation.Size;

namespace Nokia.CameraLensBase
{
    public class SingleShotCapture : NokiaCaptureDevice
    {
        #region Fields

        /// <summary>
        /// Relative tolerance used by AreAspectRatiosSimilar: 1.7778 against 1.7647 gives a
        /// quotient of about 1.0074, a delta of 0.0074, so they count as similar.
        /// </summary>
        private const double ASPECT_RATIO_TOLERANCE = 0.01;
        /// <summary>
        /// Preparation may fail this many times in a row with retries; the next failure (counter
        /// 11) is rethrown.
        /// </summary>
        private const int captureMaxCrashCounter = 10;
        /// <summary>
        /// Side length, in preview pixels, of the square focus region built by DoTouchAutoFocus and
        /// RunAutoFocus.
        /// </summary>
        private const double FOCUS_ROI_SIZE = 60.0;

        /// <summary>
        /// Plain delegate fields rather than events, invoked from Sequence_BuffersAvailable.
        /// </summary>
        public ImageCapturedEventhandler ImageAvailable;
        public EventHandler CaptureCompleted;

        [Obsolete("Use AutoFocusChanged")]
        public event EventHandler AutoFocusStarted;
        [Obsolete("Use AutoFocusChanged")]
        public event EventHandler AutoFocusCompleted;
        /// <summary>
        /// Raised twice per RunAutoFocus that gets past the busy check: first Running, then
        /// Focused, Unfocused or Failed.
        /// </summary>
        public event AutoFocusEventHandler AutoFocusChanged;

        /// <summary>
        /// Frames per sequence; CreateCaptureSequence adds one stream pair per frame, while
        /// Sequence_BuffersAvailable reads only the first list entry.
        /// </summary>
        private int StoryboardSize = 1;

        public Size[] previewResos;
        /// <summary>
        /// Copied from the device after opening; DoTouchAutoFocus scales screen taps into this
        /// space.
        /// </summary>
        public Size PreviewResolution;

        public PhotoCaptureDevice PhotoCam { get; internal set; }

        /// <summary>
        /// Stream pairs handed to ImageAvailable; cleared by ResetSequence without disposing the
        /// streams.
        /// </summary>
        private List<ImageCapturedEventArgs> captureStreams { get; set; }

        private CameraCaptureSequence sequence;
        /// <summary>
        /// Value that Lock3A writes to LockedAutoFocusParameters; Is3ALocked matches the property's
        /// string form against this value's.
        /// </summary>
        private readonly object LockParametersFor3A = 7;
        /// <summary>
        /// Consecutive failed preparations; reset to zero only when buffers arrive.
        /// </summary>
        private int crashCounter = 0;
        /// <summary>
        /// Lets RunAutoFocus refuse overlapping focus runs and lets CancelAutoFocus cancel the
        /// pending one.
        /// </summary>
        private IAsyncOperation<CameraFocusStatus> asyncFocusOperation;
        /// <summary>
        /// Holds whichever of preparation or capture started last, so Cancel can stop either while
        /// it is running.
        /// </summary>
        protected IAsyncAction captureAction;

        #endregion

        #region Constructors

        public SingleShotCapture(CameraSensorLocation type)
        {
            // The list must exist before any capture or Dispose touches it.
            captureStreams = new List<ImageCapturedEventArgs>();
            sensor = type;

            DeviceOpened = false;
            ReadyToCapture = false;
            IsShutterSoundEnabled = true;
            ReadCameraState();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Pending capture and focus are cancelled before the device goes; afterwards
        /// CameraCreatedCheck throws until a device is opened again.
        /// </summary>
        public override void Dispose()
        {
            Cancel();
            if (PhotoCam != null)
            {
                PhotoCam.Dispose();
                PhotoCam = null;
            }
            DeviceOpened = false;
            ReadyToCapture = false;
            sequence = null;
            captureStreams.Clear();
        }

        public override object GetDevice()
        {
            return PhotoCam;
        }

        public bool PlayShutterSound
        {
            get
            {
                // A region that requires the shutter sound overrides the user's setting.
                if ((bool)PhotoCam.GetProperty(KnownCameraGeneralProperties.IsShutterSoundRequiredForRegion))
                {
                    return true;
                }
                else
                {
                    return (bool)PhotoCam.GetProperty(KnownCameraGeneralProperties.IsShutterSoundEnabledByUser);
                }
            }
        }

        private void CameraCreatedCheck()
        {
            if (PhotoCam == null)
            {
                throw new CameraDeviceNotCreatedException();
            }
        }

        public bool IsShutterSoundEnabled
        {
            get;
            set;
        }

        public void GetPreviewBufferYCbCr(ref byte[] pixels)
        {
            CameraCreatedCheck();
            PhotoCam.GetPreviewBufferYCbCr(pixels);
        }

        protected override async Task OpenDevice(CameraSensorLocation sensor, Size resolution)
        {
            PhotoCam = await PhotoCaptureDevice.OpenAsync(sensor, resolution);
            // PreviewResolution is read from the device once it is open.
            this.PreviewResolution = this.PhotoCam.PreviewResolution;
        }

        /// <summary>
        /// async void, so callers cannot await it; it focuses and locks 3A before capturing.
        /// </summary>
        public async void AutoFocusLock3ACapture()
        {
            await CaptureImage(true);
        }

        public override async Task Capture()
        {
            await CaptureImage(false);
        }

        public bool Is3ALocked()
        {
            CameraCreatedCheck();
            object focusLock = PhotoCam.GetProperty(KnownCameraPhotoProperties.LockedAutoFocusParameters);
            if (focusLock.ToString() == LockParametersFor3A.ToString())
            {
                return true;
            }
            return false;
        }

        public void Lock3A()
        {
            CameraCreatedCheck();
            PhotoCam.SetProperty(KnownCameraPhotoProperties.LockedAutoFocusParameters, LockParametersFor3A);
        }

        public void Unlock3A()
        {
            CameraCreatedCheck();
            PhotoCam.SetProperty(KnownCameraPhotoProperties.LockedAutoFocusParameters, AutoFocusParameters.None);
        }

        public async Task DoTouchAutoFocus(Point pos)
        {
            // Maps a screen tap to preview pixels: with a 640x480 preview on a 480x800 screen, a
            // tap at (240,400) gives x=320, y=240.
            var x = PreviewResolution.Width * (pos.X / Screen.Width);
            var y = PreviewResolution.Height * (pos.Y / Screen.Height);
            double top = 0;
            double left = 0;

            //Adjust top left
            if (x < FOCUS_ROI_SIZE)
            {
                left = 0;
            }
            else if (x > PreviewResolution.Width - FOCUS_ROI_SIZE)
            {
                // Clamps so the square stays inside the preview: for width 640, x above 580 gives
                // left 580, x below 60 gives 0, otherwise x minus 30 (320 becomes 290).
                left = PreviewResolution.Width - FOCUS_ROI_SIZE;
            }
            else
            {
                left = x - (FOCUS_ROI_SIZE / 2);
            }

            if (y < FOCUS_ROI_SIZE)
            {
                top = 0;
            }
            else if (y > PreviewResolution.Height - FOCUS_ROI_SIZE)
            {
                top = PreviewResolution.Height - FOCUS_ROI_SIZE;
            }
            else
            {
                top = y - (FOCUS_ROI_SIZE / 2);
            }
            await RunAutoFocus(left, top);
        }

        /// <summary>
        /// The default -1 leaves the device's current focus region untouched.
        /// </summary>
        public async Task<bool> RunAutoFocus(double roiLeft = -1, double roiTop = -1)
        {
            var result = false;
            AutoFocusEventArgs.FocusStatus status;
            CameraCreatedCheck();
            // Returns false without raising any event while another focus run is still in
            // progress.
            if (asyncFocusOperation != null && asyncFocusOperation.Status == AsyncStatus.Started)
            {
                return result;
            }

            // The region is applied only on a real device, not the emulator.
            if (roiLeft != -1 && roiTop != -1 && Microsoft.Devices.Environment.DeviceType == DeviceType.Device)
            {
                PhotoCam.FocusRegion = new Windows.Foundation.Rect(roiLeft, roiTop, FOCUS_ROI_SIZE, FOCUS_ROI_SIZE);
            }

            this.AutoFocusStarted?.Invoke(this, new EventArgs());
            status = AutoFocusEventArgs.FocusStatus.Running;
            AutoFocusChanged?.Invoke(this, new AutoFocusEventArgs(status));
            try
            {
                asyncFocusOperation = PhotoCam.FocusAsync();
                await asyncFocusOperation;
                //focusStatus=0 indicates success
                var focusStatus = asyncFocusOperation.GetResults();
                // Only Locked counts as focused, but result is true for any run that finished
                // without an exception, so FocusAnd3ALock locks 3A even when unfocused.
                status = (focusStatus == CameraFocusStatus.Locked) ? AutoFocusEventArgs.FocusStatus.Focused : AutoFocusEventArgs.FocusStatus.Unfocused;
                result = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                // Operation was aborted - fine to ignore
                status = AutoFocusEventArgs.FocusStatus.Unfocused;
            }
            catch (System.InvalidOperationException ex)
            {
                // Instance is busy performing the focus operation
                status = AutoFocusEventArgs.FocusStatus.Failed;
            }

            AutoFocusChanged?.Invoke(this, new AutoFocusEventArgs(status));
            // The obsolete events still fire alongside AutoFocusChanged.
            AutoFocusCompleted?.Invoke(this, new EventArgs());
            return result;
        }

        public void CancelAutoFocus()
        {
            if (asyncFocusOperation != null && asyncFocusOperation.Status == AsyncStatus.Started)
            {
                asyncFocusOperation.Cancel();
            }
        }

        public async Task FocusAnd3ALock()
        {
            var result = await RunAutoFocus();
            if (result) Lock3A();
        }

        /// <summary>
        /// The order matters: build the sequence, clear ReadyToCapture, optionally focus and lock,
        /// then start; the image arrives later through Sequence_BuffersAvailable.
        /// </summary>
        private async Task CaptureImage(bool focus)
        {
            if (sequence == null)
            {
                await CreateCaptureSequence();
            }
            // This stays false until Sequence_BuffersAvailable runs.
            ReadyToCapture = false;

            if (focus)
                await FocusAnd3ALock();

            // Dispose or ResetSequence during the awaited focus can clear the sequence.
            if (sequence == null)
            {
                throw new CameraDeviceNotCreatedException();
            }
            captureAction = sequence.StartCaptureAsync();
            await captureAction;
        }

        public void Cancel()
        {
            if (captureAction != null && captureAction.Status == AsyncStatus.Started)
            {
                captureAction.Cancel();
            }

            CancelAutoFocus();
        }


        private void ReadCameraState()
        {
            // Sorted by area descending, so index 0 is the largest resolution.
            previewResos =
                PhotoCaptureDevice.GetAvailablePreviewResolutions(sensor)
                    .OrderByDescending(r => r.Height * r.Width)
                    .ToArray();
            captureResos =
                PhotoCaptureDevice.GetAvailableCaptureResolutions(sensor)
                    .OrderByDescending(r => r.Height * r.Width)
                    .ToArray();
        }

        //-----------------------------camera sequence ----------------------------

        // Create a capture sequence.
        private async Task CreateCaptureSequence()
        {
            CameraCreatedCheck();

            sequence = PhotoCam.CreateCaptureSequence((uint) StoryboardSize);
            sequence.BuffersAvailable += Sequence_BuffersAvailable;

            for (var i = 0; i < StoryboardSize; ++i)
            {
                var imageStream = new MemoryStream();
                var thumbnailStream = new MemoryStream();

                // With one frame the single pair sits at index 0, where Sequence_BuffersAvailable
                // reads it.
                captureStreams.Insert(0, new ImageCapturedEventArgs(imageStream, thumbnailStream));

                sequence.Frames[i].CaptureStream = imageStream.AsOutputStream();
                sequence.Frames[i].ThumbnailStream = thumbnailStream.AsOutputStream();
            }

            try
            {
                // Stored in captureAction so Cancel can abort preparation too.
                captureAction = PhotoCam.PrepareCaptureSequenceAsync(sequence);
                await captureAction;
            }
            catch (Exception)
            {
                //For crash workaround we need to ensure that there is no comeback from retry after maxcount. 
                ResetSequence();
                crashCounter++;
                if (crashCounter > captureMaxCrashCounter)
                {
                    throw;
                }
            }
            if (sequence == null)
            {
                // Give the device some time before retrying the preparation
                System.Threading.Thread.Sleep(100);
                // Retries by recursion after a blocking 100 ms pause of the calling thread, until
                // preparation succeeds or the counter limit rethrows.
                await CreateCaptureSequence();
            }
        }

        /// <summary>
        /// Forces the next capture to build and prepare a new sequence.
        /// </summary>
        public void ResetSequence()
        {
            captureStreams.Clear();
            sequence = null;
        }

        /// <summary>
        /// Will be called by camera when captured image is ready.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="o"></param>
        void Sequence_BuffersAvailable(CameraCaptureSequence s, object o)
        {
            ImageCapturedEventArgs captured = captureStreams.ElementAt(0);
            // Empty streams only break into an attached debugger; handlers still receive them.
            if (captured.ImageStream.Length == 0 || captured.ThumbnailStream.Length == 0)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break(); //investigate why this side is fail sometimes.
                }
            }

            if (ImageAvailable != null)
            {
                ImageAvailable(this, captured);
            }
            // Streams are not disposed here, so handlers own what they received.
            ResetSequence();
            ReadyToCapture = true;
            // A delivered image clears the failure streak.
            crashCounter = 0;
            if (CaptureCompleted != null)
            {
                CaptureCompleted(this, new EventArgs());
            }
        }

        protected override void OnDeviceOpen()
        {
            DeviceOpened = true;
            // Shutter sound uses IsShutterSoundEnabled as it is at open time; later changes need
            // SetProperty.
            PhotoCam.SetProperty(KnownCameraPhotoProperties.FlashMode, FlashState.Off);
            PhotoCam.SetProperty(KnownCameraGeneralProperties.PlayShutterSoundOnCapture, IsShutterSoundEnabled);
        }

        public override void SetProperty(Guid propertyId, object value)
        {
            PhotoCam.SetProperty(propertyId, value);
        }

        /// <summary>
        /// Returns an empty 0x0 Size when no resolution matches: for 4:3 among 640x480, 2592x1944
        /// and 1280x720 it returns 2592x1944.
        /// </summary>
        public static Size GetHighestResolutionForAspectRatio(IEnumerable<Size> resolutions, double aspectRatio)
        {
            Size highestResolution = new Size();

            foreach (var resolution in resolutions)
            {
                bool similar = AreAspectRatiosSimilar(resolution.Width / resolution.Height, aspectRatio);
                if (similar)
                {
                    if (resolution.Width > highestResolution.Width || resolution.Height > highestResolution.Height)
                        highestResolution = resolution;
                }
            }

            return highestResolution;
        }

        /// <summary>
        /// A zero aspectRatio2 yields an infinite delta, so the result is false.
        /// </summary>
        public static bool AreAspectRatiosSimilar(double aspectRatio1, double aspectRatio2)
        {
            double delta = Math.Abs(aspectRatio1 / aspectRatio2 - 1);
            return delta <= ASPECT_RATIO_TOLERANCE;
        }

        #endregion
    }
}
