// Stand-in for the Windows Phone 8 platform: the Silverlight core of System.Windows (dependency
// properties, elements, the application and its host). Plain: elements keep the values set on
// them, with no layout or rendering pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1,
    }

    public enum FlowDirection
    {
        LeftToRight = 0,
        RightToLeft = 1,
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3,
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3,
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Edges count as inside.
        /// </summary>
        public bool Contains(Point point)
        {
            return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
        }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            PropertyChangedCallback = propertyChangedCallback;
        }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata);
        }

        internal object DefaultValue
        {
            get { return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null; }
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// The x:Name scope of the view this object was loaded in, shared by the whole tree.
        /// </summary>
        internal Dictionary<string, object> NameScope;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public object GetValue(DependencyProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        /// <summary>
        /// Raised after a property's value changes; the bindings that take this object as their
        /// source follow it.
        /// </summary>
        internal event Action<DependencyProperty> ValueChanged;

        /// <summary>
        /// The changed callback and ValueChanged run only when the value differs from the one held.
        /// </summary>
        public void SetValue(DependencyProperty property, object value)
        {
            object oldValue = GetValue(property);
            values[property] = value;
            if (Equals(oldValue, value))
            {
                return;
            }
            if (property.Metadata != null && property.Metadata.PropertyChangedCallback != null)
            {
                property.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(property, oldValue, value));
            }
            if (ValueChanged != null)
            {
                ValueChanged(property);
            }
        }
    }

    public class UIElement : DependencyObject
    {
        public UIElement()
        {
            Opacity = 1.0;
        }

        public Visibility Visibility { get; set; }

        public double Opacity { get; set; }

        public Transform RenderTransform { get; set; }

        public event EventHandler<Input.ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<Input.ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<Input.ManipulationCompletedEventArgs> ManipulationCompleted;

        public event EventHandler<Input.GestureEventArgs> Tap;

        /// <summary>
        /// A layout pass. As on the phone, it raises LayoutUpdated on every element listening,
        /// not only on this one and its children.
        /// </summary>
        public void UpdateLayout()
        {
            FrameworkElement.RaiseLayoutUpdated();
        }

        internal virtual void OnTap(Input.GestureEventArgs e)
        {
            if (Tap != null)
            {
                Tap(this, e);
            }
        }

        /// <summary>
        /// A one-step drag: started, one delta of the whole translation, completed.
        /// </summary>
        internal void OnManipulation(Point translation)
        {
            if (ManipulationStarted != null)
            {
                ManipulationStarted(this, new Input.ManipulationStartedEventArgs());
            }
            if (ManipulationDelta != null)
            {
                ManipulationDelta(this, new Input.ManipulationDeltaEventArgs { DeltaManipulation = new Input.ManipulationDelta { Translation = translation } });
            }
            if (ManipulationCompleted != null)
            {
                ManipulationCompleted(this, new Input.ManipulationCompletedEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private static event EventHandler layoutPass;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            MaxWidth = double.PositiveInfinity;
            Resources = new ResourceDictionary();
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public double MinHeight { get; set; }

        public double MaxWidth { get; set; }

        /// <summary>
        /// No layout pass runs here, so the actual size is the size set, or 0 while unset.
        /// </summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public FlowDirection FlowDirection { get; set; }

        public string Name { get; set; }

        public ResourceDictionary Resources { get; private set; }

        /// <summary>
        /// As on the phone, a layout pass raises this on every element listening, with a null
        /// sender.
        /// </summary>
        public event EventHandler LayoutUpdated
        {
            add { layoutPass += value; }
            remove { layoutPass -= value; }
        }

        internal static void RaiseLayoutUpdated()
        {
            EventHandler handlers = layoutPass;
            if (handlers != null)
            {
                handlers(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Looks the name up in the scope of the view this element was loaded in.
        /// </summary>
        public object FindName(string name)
        {
            object found;
            return NameScope != null && NameScope.TryGetValue(name, out found) ? found : null;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DataTemplate
    {
    }

    public class Application
    {
        private static Application current;

        public Application()
        {
            Host = new SilverlightHost();
            // The theme's resources, which the views reach by {StaticResource}.
            Resources = new ResourceDictionary { { "PhoneAccentBrush", new SolidColorBrush { Color = new Color { A = 0xFF, R = 0x1B, G = 0xA1, B = 0xE2 } } } };
            current = this;
        }

        public static Application Current
        {
            get { return current ?? new Application(); }
        }

        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; private set; }

        /// <summary>
        /// Builds the view named by "/Assembly;component/path.xaml" onto the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// An application content file by its relative path, found under the application's folder;
        /// null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }
    }

    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    /// <summary>
    /// The device screen: 480x800 at scale factor 100 unless set otherwise.
    /// </summary>
    public class Content
    {
        public Content()
        {
            ActualWidth = 480;
            ActualHeight = 800;
            ScaleFactor = 100;
        }

        public double ActualWidth { get; set; }

        public double ActualHeight { get; set; }

        public int ScaleFactor { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public IO.Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// There is one UI thread here and nothing queues: BeginInvoke runs the action at once.
    /// </summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();

        public void BeginInvoke(Action action)
        {
            action();
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}
