/*
 * Restyles the base message dialog as an error box with a dark red background and yellow text,
 * then shows it. It defaults to a five-second timeout, so it closes itself unless the caller
 * passes zero or less.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace MessageDialog
{
    public class ErrorDialog :MessageDialog
    {
        public override void Show(Grid LayoutRoot, Microsoft.Phone.Shell.IApplicationBar AppBar, String Msg = "", Int32 Timeout=5, DialogBoxButton Buttons = DialogBoxButton.OKCancel, MessageBoxResult DefaultResult = MessageBoxResult.Cancel)
        {
            // Fully opaque, with red at 90 of 255 and no green or blue.
            this.DialogBorder.Background = new SolidColorBrush(Color.FromArgb(255, 90, 0, 0));
            this.TextMessage.Foreground = new SolidColorBrush(Colors.Yellow);
            // Only OK is ever shown, whatever Buttons is; a timeout reports DefaultResult.
            base.Show(LayoutRoot,AppBar,Msg,Timeout,DialogBoxButton.OK,DefaultResult);
        }
    }
}
