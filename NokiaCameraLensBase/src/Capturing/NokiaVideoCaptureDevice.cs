/*
 * Wraps an AudioVideoCaptureDevice for one camera sensor as a NokiaCaptureDevice. The constructor
 * reads the sensor's supported resolutions, largest pixel area first. OpenDevice fills the device
 * field, OnDeviceOpen marks it opened, and Dispose releases it and clears both flags. Recording
 * needs SetSink before Capture, which streams into that sink until FinilizeCapture stops it.
 */
using System;
using System.Linq;
using Windows.Phone.Media.Capture;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Nokia.CameraLensBase.Capturing
{
    public class NokiaVideoCaptureDevice : NokiaCaptureDevice
    {
        private AudioVideoCaptureDevice device { get; set; }
        private Windows.Storage.Streams.IRandomAccessStream sink;

        public override object GetDevice()
        {
            return device;
        }

        public NokiaVideoCaptureDevice(CameraSensorLocation type)
        {
            sensor = type;            
            DeviceOpened = false;
            ReadyToCapture = false;
            ReadCameraState();
        }

        public override void Dispose()
        {
            if (device != null)
            {
                device.Dispose();
                device = null;
            }

            DeviceOpened = false;
            ReadyToCapture = false;
        }

        private void ReadCameraState()
        {
            // Sorted by Height * Width descending, so index 0 holds the largest option, e.g.
            // 1920x1080 comes before 1280x720.
            captureResos = AudioVideoCaptureDevice.GetAvailableCaptureResolutions(sensor).OrderByDescending(r => r.Height * r.Width).ToArray();
        }
        
        public override void SetProperty(Guid propertyId, object value)
        {
            // Needs an opened device: before OpenDevice completes, or after Dispose, the field is
            // null.
            device.SetProperty(propertyId, value);
        }

        protected async override Task OpenDevice(CameraSensorLocation sensor, Size resolution)
		{
            this.device = await AudioVideoCaptureDevice.OpenAsync(sensor, resolution);
        }

        protected override void OnDeviceOpen()
        {
            DeviceOpened = true;
        }

        public void SetSink(Windows.Storage.Streams.IRandomAccessStream sink)
        {
            this.sink = sink;
        }

        public async override Task Capture()
        {
            await device.StartRecordingToStreamAsync(sink);
        }
        
        public async Task FinilizeCapture()
        {
            await device.StopRecordingAsync();
        }

    }
}
