// Stand-in for the Windows Phone 8 platform: the Silverlight controls and shapes the views use,
// the phone's frame, page orientation and round button, and the arc shape.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public Brush Background { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                object oldContent = content;
                content = value;
                // OnContentChanged runs on every set here, even when the same content is set
                // again, unlike the phone, where a dependency property's change handling runs only
                // when the value differs.
                OnContentChanged(oldContent, value);
            }
        }

        public DataTemplate ContentTemplate { get; set; }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class HyperlinkButton : ContentControl
    {
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new List<UIElement>();
        }

        public Brush Background { get; set; }

        public List<UIElement> Children { get; private set; }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }

        public IList AddedItems { get; private set; }
    }

    public class ListBox : Control
    {
        private object selectedItem;

        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The item's property that each entry shows.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        /// <summary>
        /// Setting another item, as a pick on the screen does, raises SelectionChanged.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                object oldItem = selectedItem;
                if (Equals(oldItem, value))
                {
                    return;
                }
                selectedItem = value;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(oldItem == null ? new object[0] : new[] { oldItem }, value == null ? new object[0] : new[] { value }));
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}

namespace Microsoft.Expression.Shapes
{
    public enum UnitType
    {
        Pixel = 0,
        Percent = 1,
    }

    /// <summary>
    /// A ring segment from StartAngle to EndAngle, in degrees.
    /// </summary>
    public class Arc : System.Windows.Shapes.Shape
    {
        public double StartAngle { get; set; }

        public double EndAngle { get; set; }

        public double ArcThickness { get; set; }

        public UnitType ArcThicknessUnit { get; set; }

        public Stretch Stretch { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34,
    }

    public class PhoneApplicationFrame : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// This stub lets code set the orientation, unlike the phone's frame, whose Orientation has
        /// no public setter and follows the device.
        /// </summary>
        public PageOrientation Orientation { get; set; }
    }

    public class RoundButton : System.Windows.Controls.Control
    {
        public ImageSource Image { get; set; }

        public event System.Windows.RoutedEventHandler Click;

        /// <summary>
        /// A tap on the button clicks it.
        /// </summary>
        internal override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            base.OnTap(e);
            if (Click != null)
            {
                Click(this, new System.Windows.RoutedEventArgs());
            }
        }
    }
}
