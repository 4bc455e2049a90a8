// Stand-in for the Windows Phone 8 platform: the touch input events' arguments.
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
        public Point GetPosition(UIElement relativeTo)
        {
            throw new NotImplementedException();
        }
    }
}
