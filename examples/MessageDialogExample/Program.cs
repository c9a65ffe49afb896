/*
 * Runs three dialogs one after another on the UI thread that Phone.StartUIThread returns, while
 * the main thread waits between them. Every control is created and shown inside dispatcher.Invoke,
 * so it lives on that thread. The main thread only blocks on the AutoResetEvent that each OnHide
 * handler sets. The first dialog is closed by tapping its OkButton, the second gets no answer, and
 * the third is an ErrorDialog, after which the dispatcher is shut down.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using MessageDialog;
using WindowsPhone;

namespace MessageDialogExample
{
    /// <summary>
    /// Shows the library's dialogs on a page's Grid with an application bar, on the stand-in phone:
    /// one answered by its OK button, one that times out, and an error.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Dispatcher dispatcher = Phone.StartUIThread();
            // Auto-reset, so each WaitOne below takes up exactly one Set from an OnHide handler
            // before the next dialog is shown.
            AutoResetEvent hidden = new AutoResetEvent(false);
            // Assigned inside the first Invoke and captured by the later lambdas, so all three
            // dialogs and the Grid are created on the UI thread.
            Grid layoutRoot = null;
            ApplicationBar appBar = null;
            MessageDialog.MessageDialog dialog = null;
            MessageDialog.MessageDialog question = null;
            ErrorDialog error = null;

            dispatcher.Invoke(() =>
            {
                layoutRoot = new Grid();
                appBar = new ApplicationBar();
                dialog = new MessageDialog.MessageDialog();
                question = new MessageDialog.MessageDialog();
                error = new ErrorDialog();
                layoutRoot.Children.Add(dialog);
                layoutRoot.Children.Add(question);
                layoutRoot.Children.Add(error);
                dialog.OnHide += result => { Console.WriteLine("OnHide: " + result); hidden.Set(); };
                question.OnHide += result => { Console.WriteLine("OnHide after the timeout: " + result); hidden.Set(); };
                error.OnHide += result => { Console.WriteLine("ErrorDialog OnHide: " + result); hidden.Set(); };

                dialog.Show(layoutRoot, appBar, "Save the changes?", 10, DialogBoxButton.OKCancel);
                Console.WriteLine("Shown with OK and Cancel; tapping OK");
                // OkButton is looked up by name in the dialog, so the tap reaches the same dialog
                // whose OnHide sets hidden.
                Phone.Tap((UIElement)dialog.FindName("OkButton"));
            });
            hidden.WaitOne();

            dispatcher.Invoke(() =>
            {
                // Nothing taps here, so the next WaitOne returns only once question raises OnHide
                // without any gesture from this thread.
                question.Show(layoutRoot, appBar, "Delete the file?", 1, DialogBoxButton.YesNo, MessageBoxResult.No);
                Console.WriteLine("Shown with Yes and No for 1 s; no answer");
            });
            hidden.WaitOne();

            dispatcher.Invoke(() =>
            {
                error.Show(layoutRoot, appBar, "The network is down.", 1);
                Console.WriteLine("ErrorDialog shown with OK only for 1 s");
            });
            hidden.WaitOne();
            dispatcher.InvokeShutdown();
        }
    }
}
