// Stand-in for the Windows Phone 8 platform: the touch input events' arguments, and the touch
// screen that raises them.
namespace System.Windows.Input
{
    public class ManipulationDelta
    {
        public Point Translation { get; set; }
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        internal Point Position;

        /// <summary>
        /// With no layout here, the point is the one the tap was delivered at, whatever element
        /// it is taken relative to.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    /// <summary>
    /// The stand-in's touch screen: delivers a finger's tap or drag to an element, raising its
    /// touch events. A disabled control takes no touch; a tap on a button clicks it.
    /// </summary>
    public static class TouchScreen
    {
        public static void Tap(UIElement element, Point position)
        {
            if (Takes(element))
            {
                element.OnTap(new GestureEventArgs { Position = position });
            }
        }

        public static void Manipulate(UIElement element, Point translation)
        {
            if (Takes(element))
            {
                element.OnManipulation(translation);
            }
        }

        private static bool Takes(UIElement element)
        {
            var control = element as Controls.Control;
            return control == null || control.IsEnabled;
        }
    }
}
