/*
 * Exposes one shared set of fixed display and image sizes. The static constructor builds the only
 * instance through the private constructor, and every setter is private and assigned only there,
 * so the values stay at these defaults for the app's lifetime.
 */
namespace CameraLensBase.Settings
{
    /// <summary>
    /// Handles common app settings
    /// </summary>
    public class AppSettings
    {
        private static readonly AppSettings InstancePointer;
        public static AppSettings Instance { get { return InstancePointer; } }
        public bool LowEndDevice { get; private set; }

        public int PreviewImageHeight { get; private set; }
        public int PreviewImageWidth { get; private set; }

        public int ScreenWidth { get; private set; }
        public int ScreenHeight { get; private set; }

        public int ViewfinderWidth { get; private set; }
        public int ViewfinderHeight { get; private set; }

        /// <summary>
        /// Runs once before Instance is first read, so Instance is never null.
        /// </summary>
        static AppSettings()
        {
            InstancePointer = new AppSettings();
        }

        private AppSettings()
        {
            LowEndDevice = false;

            PreviewImageHeight = 480;
            PreviewImageWidth = 640;

            ViewfinderWidth = 640;
            ViewfinderHeight = 480;

            ScreenWidth = 800;
            ScreenHeight = 480;
        }
    }
}
