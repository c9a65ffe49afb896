// Stand-in for the Windows Phone runtime: dependency objects, elements and the basic value types of System.Windows.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    public class DependencyProperty
    {
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            DependencyProperty property = new DependencyProperty();
            // The name, property type and owner type are ignored here and only the default value
            // is kept, while Silverlight registers the property under its name for its owner type.
            property.DefaultValue = typeMetadata != null ? typeMetadata.DefaultValue : null;
            return property;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public DependencyObject()
        {
            Dispatcher = Dispatcher.Current;
        }

        public Dispatcher Dispatcher { get; private set; }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Stores any value as given, with no check against the registered property type and no
            // change callback, unlike Silverlight's SetValue.
            _values[dp] = value;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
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

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class UIElement : DependencyObject
    {
        public UIElement()
        {
            Opacity = 1;
            IsHitTestVisible = true;
        }

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public bool IsHitTestVisible { get; set; }
        public System.Windows.Media.Effects.Effect Effect { get; set; }

        public event RoutedEventHandler GotFocus;
        public event EventHandler<GestureEventArgs> Tap;
        public event KeyEventHandler KeyDown;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal void RaiseGotFocus()
        {
            if (GotFocus != null)
            {
                GotFocus(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal void RaiseTap()
        {
            if (Tap != null)
            {
                Tap(this, new GestureEventArgs { OriginalSource = this });
            }
        }

        internal void RaiseKeyDown(Key key)
        {
            if (KeyDown != null)
            {
                KeyDown(this, new KeyEventArgs { Key = key, OriginalSource = this });
            }
        }

        internal void RaiseMouseLeftButtonDown()
        {
            if (MouseLeftButtonDown != null)
            {
                MouseLeftButtonDown(this, new MouseButtonEventArgs { OriginalSource = this });
            }
        }

        internal void RaiseMouseLeftButtonUp()
        {
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, new MouseButtonEventArgs { OriginalSource = this });
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        internal Dictionary<string, object> NameScope;
        internal List<KeyValuePair<string, string>> Bindings;
        internal bool WasLoaded;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public ResourceDictionary Resources { get; set; }

        public object DataContext
        {
            get
            {
                return _dataContext;
            }
            set
            {
                _dataContext = value;
                WindowsPhone.Xaml.ApplyBindings(this);
            }
        }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            if (NameScope != null && NameScope.TryGetValue(name, out found))
            {
                return found;
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            // Loaded fires at most once per element here, while in Silverlight it fires each time
            // the element joins a live visual tree.
            if (!WasLoaded && Loaded != null)
            {
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            }
            WasLoaded = true;
        }
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Back,
        Tab,
        Enter,
        Escape,
        Space
    }

    public enum KeyboardNavigationMode
    {
        Local,
        Cycle,
        Once
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
        public bool Handled { get; set; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject
    {
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public object DefaultStyleKey { get; set; }
        public System.Windows.Input.KeyboardNavigationMode TabNavigation { get; set; }

        public bool Focus()
        {
            // Always raises GotFocus and returns true here, while Silverlight returns false when
            // the control cannot take focus, for example when it is disabled or hidden.
            RaiseGotFocus();
            return true;
        }

        public bool ApplyTemplate()
        {
            // Builds nothing and always returns false here, while Silverlight applies the control
            // template and returns true when it built a new visual tree.
            return false;
        }
    }
}
