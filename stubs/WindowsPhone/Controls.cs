// Stand-in for the Windows Phone runtime: the controls and panels of System.Windows.Controls (a plain tree of objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows
{
    // Unexpanded: it keeps only the paths its bindings read, by which the host shows an item.
    public class DataTemplate : DependencyObject
    {
        public DataTemplate()
        {
            Paths = new List<string>();
        }

        public List<string> Paths { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = "";
        }

        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        public bool AcceptsReturn { get; set; }
        public TextWrapping TextWrapping { get; set; }

        /// <summary>
        /// Empty body here: no text gets selected, while Silverlight's TextBox selects all of its
        /// text.
        /// </summary>
        public void SelectAll()
        {
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            // A plain list here: adding an element sets no parent and starts no layout, unlike
            // Silverlight's UIElementCollection, which also rejects an element that already has a
            // parent.
            Children = new List<UIElement>();
        }

        public List<UIElement> Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
    }

    public class ColumnDefinition : DependencyObject
    {
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
    }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new List<object>();
        }

        public List<object> Items { get; private set; }
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }

    public class ListBox : ItemsControl
    {
    }

    public class Slider : Control
    {
        public double Value { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public bool IsPressed { get; internal set; }

        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public class Popup : FrameworkElement
    {
        public bool IsOpen { get; set; }
        public UIElement Child { get; set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(System.Windows.DependencyObject element)
        {
            return false;
        }
    }
}
