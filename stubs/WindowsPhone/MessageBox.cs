// Stand-in for the Windows Phone runtime: MessageBox, reported to the host, answered by it.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            WindowsPhone.Phone.Report("MessageBox \"" + caption + "\": " + messageBoxText.Replace("\r\n", " ").Replace('\n', ' ').Trim());
            // No one is asked: the answer comes at once. On the phone, Show waits for the user to
            // tap a button.
            MessageBoxResult result = WindowsPhone.Phone.NextMessageBoxResult ?? MessageBoxResult.OK;
            WindowsPhone.Phone.NextMessageBoxResult = null;
            return result;
        }
    }
}
