// Stand-in for the Windows Phone 8 platform: the camera of Windows.Phone.Media.Capture. A device,
// so it is not rebuilt: its behaviour is a plain stand-in.
using System;
using System.Collections.Generic;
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
        public IReadOnlyList<CameraCaptureFrame> Frames { get; internal set; }

        public event TypedEventHandler<CameraCaptureSequence, object> BuffersAvailable;

        public IAsyncAction StartCaptureAsync()
        {
            throw new NotImplementedException();
        }
    }

    public class PhotoCaptureDevice : IDisposable
    {
        public static IReadOnlyList<Size> GetAvailablePreviewResolutions(CameraSensorLocation sensor)
        {
            throw new NotImplementedException();
        }

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            throw new NotImplementedException();
        }

        public static IAsyncOperation<PhotoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            throw new NotImplementedException();
        }

        public Size PreviewResolution { get; private set; }

        public Rect? FocusRegion { get; set; }

        public object GetProperty(Guid propertyId)
        {
            throw new NotImplementedException();
        }

        public void SetProperty(Guid propertyId, object value)
        {
            throw new NotImplementedException();
        }

        public void GetPreviewBufferYCbCr(byte[] pixels)
        {
            throw new NotImplementedException();
        }

        public IAsyncOperation<CameraFocusStatus> FocusAsync()
        {
            throw new NotImplementedException();
        }

        public CameraCaptureSequence CreateCaptureSequence(uint numberOfFrames)
        {
            throw new NotImplementedException();
        }

        public IAsyncAction PrepareCaptureSequenceAsync(CameraCaptureSequence sequence)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    public class AudioVideoCaptureDevice : IDisposable
    {
        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            throw new NotImplementedException();
        }

        public static IAsyncOperation<AudioVideoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            throw new NotImplementedException();
        }

        public void SetProperty(Guid propertyId, object value)
        {
            throw new NotImplementedException();
        }

        public IAsyncAction StartRecordingToStreamAsync(IRandomAccessStream stream)
        {
            throw new NotImplementedException();
        }

        public IAsyncAction StopRecordingAsync()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
