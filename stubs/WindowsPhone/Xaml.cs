// Stand-in for the Windows Phone runtime: the XAML loader behind Application.LoadComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace WindowsPhone
{
    internal static class Xaml
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        // What the default XAML namespace maps to.
        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Effects", "System.Windows.Media.Imaging"
        };

        // Builds the tree of "/Assembly;component/Path.xaml" onto the component.
        internal static void Load(object component, Uri uri)
        {
            string path = uri.OriginalString.TrimStart('/');
            int i = path.IndexOf(";component/");
            XElement root = Read(Assembly.Load(path.Substring(0, i)), path.Substring(i + 11));
            Dictionary<string, object> scope = new Dictionary<string, object>();
            FrameworkElement element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = scope;
            }
            Fill(component, root, component, scope);
        }

        // The page class whose XAML is at that path ("/SettingsAbout.xaml") in the application's assembly.
        internal static Type FindPageType(string path)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            XElement root = Read(assembly, path.TrimStart('/'));
            return root == null ? null : assembly.GetType((string)root.Attribute(XName.Get("Class", XamlNamespace)));
        }

        /// <summary>
        /// Copies each bound source property once, when called; Silverlight bindings also pick up
        /// later changes that the source reports through INotifyPropertyChanged.
        /// </summary>
        internal static void ApplyBindings(FrameworkElement element)
        {
            object source = element.DataContext;
            if (element.Bindings == null || source == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> binding in element.Bindings)
            {
                PropertyInfo from = source.GetType().GetProperty(binding.Value);
                if (from != null)
                {
                    Set(element, FindProperty(element.GetType(), binding.Key), from.GetValue(source));
                }
            }
        }

        private static XElement Read(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        private static object Create(XElement element, object component, Dictionary<string, object> scope)
        {
            object obj = Activator.CreateInstance(FindType(element.Name, component));
            if (obj is Storyboard)
            {
                ((Storyboard)obj).NameScope = scope;
            }
            // DataTemplates stay unexpanded.
            if (!(obj is DataTemplate))
            {
                Fill(obj, element, component, scope);
            }
            else
            {
                foreach (XElement templated in element.Descendants())
                {
                    foreach (XAttribute attribute in templated.Attributes())
                    {
                        if (attribute.Value.StartsWith("{Binding "))
                        {
                            ((DataTemplate)obj).Paths.Add(attribute.Value.Substring(9).TrimEnd('}'));
                        }
                    }
                }
            }
            return obj;
        }

        private static void Fill(object obj, XElement element, object component, Dictionary<string, object> scope)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                string text = attribute.Value;
                if (attribute.Name.NamespaceName == XamlNamespace && name == "Name")
                {
                    scope[text] = obj;
                    if (obj is FrameworkElement)
                    {
                        ((FrameworkElement)obj).Name = text;
                    }
                }
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName != "")
                {
                    continue;
                }
                if (obj is Timeline && name == "Storyboard.TargetName")
                {
                    ((Timeline)obj).TargetName = text;
                }
                if (obj is Timeline && name == "Storyboard.TargetProperty")
                {
                    ((Timeline)obj).TargetProperty = text;
                }
                EventInfo e = obj.GetType().GetEvent(name);
                PropertyInfo property = FindProperty(obj.GetType(), name);
                if (e != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else if (property == null || !property.CanWrite)
                {
                    // Attached properties (Grid.Row), and what the stand-in does not have.
                }
                else if (text.StartsWith("{Binding") && !text.Contains("ElementName=") && obj is FrameworkElement)
                {
                    FrameworkElement target = (FrameworkElement)obj;
                    // Only the text before the first comma is kept as the path, so Converter, Mode
                    // and the binding's other settings are dropped, unlike Silverlight's Binding,
                    // which honors them ({Binding Path=Name, Mode=TwoWay} gives the path Name).
                    string path = text.Substring(8).TrimEnd('}').Split(',')[0].Trim();
                    if (path.StartsWith("Path="))
                    {
                        path = path.Substring(5);
                    }
                    if (target.Bindings == null)
                    {
                        target.Bindings = new List<KeyValuePair<string, string>>();
                    }
                    target.Bindings.Add(new KeyValuePair<string, string>(name, path));
                }
                else if (!text.StartsWith("{"))
                {
                    property.SetValue(obj, FromText(text, property.PropertyType));
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(obj, Create(child, component, scope));
                    continue;
                }
                // A property element: Grid.RowDefinitions, Rectangle.Fill, UserControl.Resources, ...
                PropertyInfo property = FindProperty(obj.GetType(), child.Name.LocalName.Substring(dot + 1));
                if (property == null)
                {
                    continue;
                }
                foreach (XElement item in child.Elements())
                {
                    object value = Create(item, component, scope);
                    object current = property.GetValue(obj);
                    if (current is IDictionary)
                    {
                        string key = (string)item.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)item.Attribute(XName.Get("Name", XamlNamespace));
                        ((IDictionary)current)[key] = value;
                    }
                    else if (current is IList)
                    {
                        ((IList)current).Add(value);
                    }
                    else
                    {
                        property.SetValue(obj, value);
                    }
                }
            }
        }

        private static void AddContent(object obj, object child)
        {
            // The content property is taken from this fixed list of names, in this order;
            // Silverlight reads it from the type's ContentPropertyAttribute.
            foreach (string name in new string[] { "Children", "Items", "KeyFrames", "Content", "Child" })
            {
                PropertyInfo property = FindProperty(obj.GetType(), name);
                if (property != null && typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    ((IList)property.GetValue(obj)).Add(child);
                    return;
                }
                if (property != null)
                {
                    property.SetValue(obj, child);
                    return;
                }
            }
            throw new InvalidOperationException(obj.GetType().Name + " takes no content");
        }

        private static Type FindType(XName name, object component)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                // clr-namespace:N[;assembly=A]: namespace N in any loaded (or referenced) assembly.
                string full = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                foreach (AssemblyName reference in component.GetType().Assembly.GetReferencedAssemblies())
                {
                    assemblies.Add(Assembly.Load(reference));
                }
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly.GetType(full);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            else
            {
                foreach (string n in DefaultNamespaces)
                {
                    Type type = typeof(Xaml).Assembly.GetType(n + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        // The most derived public property of that name.
        private static PropertyInfo FindProperty(Type type, string name)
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

        private static void Set(object obj, PropertyInfo property, object value)
        {
            if (value is string && property.PropertyType != typeof(object))
            {
                value = FromText((string)value, property.PropertyType);
            }
            property.SetValue(obj, value);
        }

        private static object FromText(string text, Type type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Thickness))
            {
                string[] parts = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double[] n = Array.ConvertAll(parts, s => double.Parse(s, invariant));
                if (n.Length == 1)
                {
                    return new Thickness(n[0], n[0], n[0], n[0]);
                }
                return n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush(ParseColor(text));
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, invariant);
            }
            if (type == typeof(Duration))
            {
                return new Duration(TimeSpan.Parse(text, invariant));
            }
            return Convert.ChangeType(text, type, invariant);
        }

        // "#AARRGGBB", "#RRGGBB" or a name of Colors.
        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
            {
                return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            }
            uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7)
            {
                v |= 0xFF000000;
            }
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
}
