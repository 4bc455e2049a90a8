// Stand-in for the Windows Phone 8 platform: Silverlight brushes, transforms and the render
// loop's event. Plain: nothing is drawn.
using System;

namespace System.Windows.Media
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3,
    }

    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class VideoBrush : Brush
    {
        /// <summary>
        /// The capture device shown, set by SetSource.
        /// </summary>
        public object Source { get; internal set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Transform : DependencyObject
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            ScaleY = 1.0;
        }

        public double ScaleY { get; set; }
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;
    }
}
