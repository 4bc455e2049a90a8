// Stand-in for the Windows Phone 8 platform: Microsoft.Devices, which tells the library it runs on
// a device, and the video brush's camera source.
namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Emulator = 0,
        Device = 1,
    }

    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Device; }
        }
    }

    public static class VideoBrushExtensions
    {
        public static void SetSource(this System.Windows.Media.VideoBrush brush, object captureSource)
        {
            brush.Source = captureSource;
        }
    }
}
