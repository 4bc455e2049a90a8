using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Nokia.CameraLensBase.Device
{
    /// <summary>
    /// Provides information about the system display.
    /// </summary>
    public static class Screen
    {
        public static double Width
        {
            get
            {
                // Width and Height each read Size, which reads Orientation again per call.
                return Size.Width;
            }
        }

        public static double Height
        {
            get
            {
                return Size.Height;
            }
        }

        public static Size Size
        {
            get
            {
                double height = Application.Current.Host.Content.ActualHeight;
                double width = Application.Current.Host.Content.ActualWidth;

                // The host content reports portrait-sized actual dimensions, so they are swapped
                // for landscape. On 800x480: landscape gives 800 wide, 480 high.
                if (IsLandscape)
                {
                    height = Application.Current.Host.Content.ActualWidth;
                    width = Application.Current.Host.Content.ActualHeight;
                }

                return new Size(width, height);
            }
        }

        /// <summary>
        /// Gets the the display resolution of 1 of 3 possible screen resolutions:
        /// 1280x720, 1280x768 or 800x480 (WVGA). 
        /// 
        /// Will always give the max screen resolution regardless of the orientation.
        /// </summary>
        public static Size DisplayResolution
        {
            get
            {
                // Only the 100 scale factor with an 800 px height maps to WVGA; every other
                // unrecognised factor falls through to 1280x720.
                if (Application.Current.Host.Content.ActualHeight == 800 && Application.Current.Host.Content.ScaleFactor == 100)
                {
                    return new Size(800, 480);
                }
                if (Application.Current.Host.Content.ScaleFactor == 160)
                {
                    return new Size(1280, 768);
                }
                    
                return new Size(1280, 720);
            }
        }

        /// <summary>
        /// Gets the screen orientation.
        /// </summary>
        public static PageOrientation Orientation
        {
            get
            {
                var orientation = PageOrientation.None;

                try 
                {
                    var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                    // RootVisual may be null or not a frame; in both cases the
                    // NullReferenceException leaves None, which is neither landscape nor portrait.
                    orientation = rootFrame.Orientation;
                }
                catch (NullReferenceException) 
                {
                    // Sometimes we're attempting to fetch the size when the app is deactivating and the root object is null.
                    // Lets swallow this error.
                }

                return orientation;
            }
        }

        /// <summary>
        /// True if the screen is in landscape mode.
        /// </summary>
        public static bool IsLandscape
        {
            get
            {
                // Orientation is read up to three times, and each read may give a different
                // answer.
                return (Orientation == PageOrientation.Landscape || Orientation == PageOrientation.LandscapeLeft || Orientation == PageOrientation.LandscapeRight);
            }
        }

        /// <summary>
        /// True if the screen is in portrait mode.
        /// </summary>
        public static bool IsPortrait
        {
            get
            {
                return (Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown || Orientation == PageOrientation.Portrait);
            }
        }
    }
}
