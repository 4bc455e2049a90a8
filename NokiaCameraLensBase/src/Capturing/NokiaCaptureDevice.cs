/*
 * Abstract base for a camera capture device, with InitializeCamera as the shared start-up path. It
 * chooses a resolution if none is set and, unless the device is already open, opens it through the
 * subclass's OpenDevice. It then calls OnDeviceOpen, sets ReadyToCapture and raises
 * CameraInitialized. Subclasses supply the device object, property setting, capture and disposal.
 */
using System;
using System.Threading.Tasks;
using Windows.Phone.Media.Capture;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Storage;

namespace Nokia.CameraLensBase.Capturing
{
    public abstract class NokiaCaptureDevice
    {
        public bool DeviceOpened { get; protected set; }
        public bool ReadyToCapture { get; protected set; }
        public CameraSensorLocation sensor { get; set; }

        public event EventHandler CameraInitialized;
        public Size[] captureResos;
        public Size CaptureResolution;

        public abstract object GetDevice();
        /// <summary>
        /// resIndex is used only while CaptureResolution is still the default empty Size, and
        /// captureResos must then hold more than resIndex entries. When the device is already open,
        /// OnDeviceOpen and CameraInitialized still run again.
        /// </summary>
        public async Task InitializeCamera(int resIndex = 2)
        {
            if (!DeviceOpened)
            {
                if (CaptureResolution.Equals(new Size()))
                    CaptureResolution = captureResos[resIndex];
                await OpenDevice(sensor, CaptureResolution);
            }
            OnDeviceOpen();
            ReadyToCapture = true;

            if (CameraInitialized != null)
            {
                CameraInitialized(this, new EventArgs());
            }
        }
        public abstract void SetProperty(Guid propertyId, object value);
        protected abstract Task OpenDevice(Windows.Phone.Media.Capture.CameraSensorLocation sensor, Size resolution);
        public abstract void Dispose();
        protected abstract void OnDeviceOpen();
        public abstract Task Capture();
    }
}
