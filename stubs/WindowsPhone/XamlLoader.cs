// Stand-in for the Windows Phone 8 platform's XAML loader, the work behind
// Application.LoadComponent: it reads a view's embedded .xaml and builds its element tree onto the
// component. Element types come from the default xmlns (the stand-in's System.Windows.*
// namespaces) or a clr-namespace; attributes are converted to the property's type; x:Name goes
// into the view's name scope; event attributes are wired to the component's handler methods;
// {StaticResource} is looked up in the view's and then the application's resources. The one
// binding taken is the one-way {Binding Path, ElementName=name}: once the view is built, the target
// property takes the named element's dependency property and follows its later changes.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Load splits the URI into an assembly name and a resource name and builds the tree by
    /// reflection: Fill runs recursively, with Set for each attribute and Add for each child, all
    /// sharing one name scope. Bindings are queued and joined only after the whole tree is built.
    /// Far less of XAML is taken than on the phone: for example, {StaticResource} and {Binding}
    /// accept only the forms handled below.
    /// </summary>
    internal class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] ContentProperties = { "Content", "Children", "KeyFrames" };

        private readonly object component;
        private readonly Dictionary<string, object> scope = new Dictionary<string, object>();
        private readonly List<Action> bindings = new List<Action>();

        private XamlLoader(object component)
        {
            this.component = component;
        }

        internal static void Load(object component, Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using (Stream stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null)
                {
                    throw new IOException("Cannot locate resource " + uri);
                }
                var loader = new XamlLoader(component);
                loader.Fill(component, XElement.Load(stream));
                // The bindings are joined once every name is in the scope.
                foreach (Action bind in loader.bindings)
                {
                    bind();
                }
            }
        }

        /// <summary>
        /// The most derived public instance property of that name, or null.
        /// </summary>
        internal static PropertyInfo Property(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        private void Fill(object target, XElement element)
        {
            var dependencyObject = target as DependencyObject;
            if (dependencyObject != null)
            {
                dependencyObject.NameScope = scope;
            }
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class" && a.Name != X + "Key"))
            {
                if (attribute.Name == X + "Name")
                {
                    scope[attribute.Value] = target;
                    var frameworkElement = target as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        frameworkElement.Name = attribute.Value;
                    }
                }
                else
                {
                    Set(target, attribute.Name.LocalName, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                // A property element such as <Grid.RenderTransform> holds the property's value;
                // any other child is content.
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo property = Member(target, name.Substring(name.IndexOf('.') + 1));
                    foreach (XElement item in child.Elements())
                    {
                        Add(target, property, item);
                    }
                }
                else
                {
                    // The content property is the first of Content, Children and KeyFrames that
                    // the type has, not the content property the type declares as in Silverlight;
                    // a child under an element with none of them makes First throw.
                    Add(target, ContentProperties.Select(p => Property(target.GetType(), p)).First(p => p != null), child);
                }
            }
        }

        private void Add(object target, PropertyInfo property, XElement element)
        {
            object value = Activator.CreateInstance(TypeOf(element.Name));
            Fill(value, element);
            object held = property.GetValue(target);
            if (held is IDictionary)
            {
                ((IDictionary)held).Add((string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name"), value);
            }
            else if (held is IList)
            {
                ((IList)held).Add(value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        private void Set(object target, string name, string text)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // An attached property, e.g. Storyboard.TargetName, set by its owner's static setter.
                MethodInfo setter = TypeOf(XName.Get(name.Substring(0, dot), "")).GetMethod("Set" + name.Substring(dot + 1));
                setter.Invoke(null, new[] { target, Convert(text, setter.GetParameters()[1].ParameterType) });
                return;
            }
            EventInfo eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo handler = null;
                for (Type type = component.GetType(); handler == null && type != null; type = type.BaseType)
                {
                    handler = type.GetMethod(text, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                if (handler == null)
                {
                    throw new InvalidOperationException("No handler " + text + " for " + name);
                }
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                return;
            }
            PropertyInfo property = Member(target, name);
            if (text.StartsWith("{Binding "))
            {
                bindings.Add(() => Bind(target, property, text));
                return;
            }
            property.SetValue(target, Convert(text, property.PropertyType));
        }

        /// <summary>
        /// "{Binding Text1, ElementName=banner}": the target property takes the named element's
        /// Text1Property now and again whenever it changes.
        /// </summary>
        private void Bind(object target, PropertyInfo property, string text)
        {
            // Unlike Silverlight, which binds to the DataContext when no source is named, a
            // binding without ElementName= makes Single throw here, and every part besides the
            // path and ElementName, such as Mode, is ignored.
            string[] parts = text.Substring(9).TrimEnd('}').Split(',').Select(p => p.Trim()).ToArray();
            string elementName = parts.Single(p => p.StartsWith("ElementName=")).Substring(12);
            var source = (DependencyObject)scope[elementName];
            var sourceProperty = (DependencyProperty)source.GetType().GetField(parts[0] + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            property.SetValue(target, source.GetValue(sourceProperty));
            source.ValueChanged += changed =>
            {
                if (changed == sourceProperty)
                {
                    property.SetValue(target, source.GetValue(sourceProperty));
                }
            };
        }

        private static PropertyInfo Member(object target, string name)
        {
            PropertyInfo property = Property(target.GetType(), name);
            if (property == null)
            {
                throw new InvalidOperationException("No member " + name + " on " + target.GetType().Name);
            }
            return property;
        }

        /// <summary>
        /// A type of the default xmlns is looked for in the stand-in's System.Windows namespaces;
        /// a clr-namespace type in the stand-in or the component's assembly.
        /// </summary>
        private Type TypeOf(XName name)
        {
            Assembly platform = typeof(UIElement).Assembly;
            string ns = name.NamespaceName;
            Type type = ns.StartsWith("clr-namespace:")
                ? new[] { platform, component.GetType().Assembly }.Select(a => a.GetType(ns.Substring(14).Split(';')[0] + "." + name.LocalName)).FirstOrDefault(t => t != null)
                : platform.GetExportedTypes().FirstOrDefault(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            if (type == null)
            {
                throw new InvalidOperationException("Unknown element " + name);
            }
            return type;
        }

        private object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (text.StartsWith("{StaticResource "))
            {
                return Resource(text.Substring(16).TrimEnd('}').Trim());
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush { Color = ColorOf(text) };
            }
            if (type == typeof(TimeSpan) || type == typeof(Duration) || type == typeof(KeyTime))
            {
                TimeSpan time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                return type == typeof(TimeSpan) ? time : type == typeof(Duration) ? new Duration(time) : (object)new KeyTime { TimeSpan = time };
            }
            if (type == typeof(Thickness))
            {
                double[] v = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0], v[0], v[0], v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            // A named value of the type itself, e.g. RepeatBehavior.Forever.
            PropertyInfo named = type.GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (named != null && named.PropertyType == type)
            {
                return named.GetValue(null);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "#AARRGGBB", "#RRGGBB" or a colour name such as "White".
        /// </summary>
        private static Color ColorOf(string text)
        {
            uint argb;
            if (text.StartsWith("#"))
            {
                argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber) | (text.Length == 7 ? 0xFF000000 : 0);
            }
            else
            {
                System.Drawing.Color named = System.Drawing.Color.FromName(text);
                if (!named.IsKnownColor)
                {
                    throw new FormatException("Unknown colour " + text);
                }
                argb = (uint)named.ToArgb();
            }
            return new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
        }

        private object Resource(string key)
        {
            object value;
            var root = component as FrameworkElement;
            // Only the root component's resources and then the application's are searched, unlike
            // Silverlight, which also searches the resources of each enclosing element.
            if ((root != null && root.Resources.TryGetValue(key, out value)) || Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new InvalidOperationException("Cannot find resource " + key);
        }
    }
}
