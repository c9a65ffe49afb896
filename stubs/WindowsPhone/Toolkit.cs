// Stand-in for the Windows Phone runtime: the Panorama and the toolkit's ToggleSwitch and LongListSelector.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Panorama : ItemsControl
    {
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        public bool? IsChecked { get; set; }
        public object Header { get; set; }
    }

    public class LongListSelector : Control
    {
        public IEnumerable ItemsSource { get; set; }
        public object SelectedItem { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate GroupItemTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// ScrollTo does nothing here; the toolkit's LongListSelector scrolls the list to the item.
        /// </summary>
        public void ScrollTo(object item)
        {
        }
    }
}
