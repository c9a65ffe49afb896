/*
 * Shows MessageDialog and ErrorDialog on a UI thread of the test's own over a Grid and an
 * ApplicationBar, recording each result passed to OnHide. Show subscribes and shows on that
 * dispatcher. The tests then check which buttons are visible, that the page and the app bar are
 * disabled while the dialog shows and are restored after it hides, and that a timeout reports the
 * default result once. Dispose shuts the dispatcher down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageDialog;
using Microsoft.Phone.Shell;
using WindowsPhone;
using Xunit;

namespace VoiceTranslator.Tests
{
    public class MessageDialogTests : IDisposable
    {
        /// <summary>
        /// Each test instance starts its own UI thread; dialogs are created, shown and tapped only
        /// through its Invoke.
        /// </summary>
        private readonly Dispatcher dispatcher = Phone.StartUIThread();
        private readonly Grid layoutRoot = new Grid();
        private readonly ApplicationBar appBar = new ApplicationBar();
        /// <summary>
        /// Filled on the dispatcher thread and read by the test after Invoke or Until has returned.
        /// </summary>
        private readonly List<MessageBoxResult> results = new List<MessageBoxResult>();

        public void Dispose()
        {
            dispatcher.InvokeShutdown();
        }

        private MessageDialog.MessageDialog Show(MessageDialog.MessageDialog dialog, int timeout, DialogBoxButton buttons, MessageBoxResult defaultResult)
        {
            dispatcher.Invoke(() =>
            {
                // Every result raised is appended, so a repeated report shows up as an extra
                // entry.
                dialog.OnHide += result => results.Add(result);
                dialog.Show(layoutRoot, appBar, "message", timeout, buttons, defaultResult);
            });
            return dialog;
        }

        private static Visibility Visibility(MessageDialog.MessageDialog dialog, string name)
        {
            return ((UIElement)dialog.FindName(name)).Visibility;
        }

        [Fact]
        public void OnlyTheFlaggedButtonsShowAndEachReportsItsOwnResult()
        {
            MessageDialog.MessageDialog dialog = null;
            dispatcher.Invoke(() => dialog = new MessageDialog.MessageDialog());
            // The timeout is 0, so the test closes the dialog itself by tapping a button.
            Show(dialog, 0, DialogBoxButton.YesNo, MessageBoxResult.Cancel);

            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(dialog, "OkButton"));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(dialog, "CancelButton"));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(dialog, "YesButton"));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(dialog, "NoButton"));
            // While the dialog shows, the page under it ignores input and the app bar is hidden.
            Assert.False(layoutRoot.IsHitTestVisible);
            Assert.False(appBar.IsVisible);

            dispatcher.Invoke(() => Phone.Tap((UIElement)dialog.FindName("NoButton")));
            // Exactly one result, No, must be reported for the tapped button.
            Assert.Equal(new[] { MessageBoxResult.No }, results);
            Assert.True(layoutRoot.IsHitTestVisible);
            Assert.True(appBar.IsVisible);
            Assert.False(((System.Windows.Controls.Primitives.Popup)dialog.FindName("PopupBox")).IsOpen);

            // Shown again, the same dialog shows the buttons it collapsed before.
            Show(dialog, 0, DialogBoxButton.OKCancel, MessageBoxResult.Cancel);
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(dialog, "OkButton"));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(dialog, "CancelButton"));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(dialog, "YesButton"));
        }

        [Fact]
        public void ATimeoutReportsTheDefaultResultOnce()
        {
            MessageDialog.MessageDialog dialog = null;
            dispatcher.Invoke(() => dialog = new MessageDialog.MessageDialog());
            Show(dialog, 1, DialogBoxButton.OKCancel, MessageBoxResult.OK);

            Assert.True(Phones.Until(dispatcher, () => results.Count > 0));
            // Waiting 1.5 s more, past another 1 s timeout, would catch a second report.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(new[] { MessageBoxResult.OK }, results);
        }

        [Fact]
        public void AnErrorDialogShowsOkOnlyAndReportsItsDefaultResult()
        {
            ErrorDialog dialog = null;
            dispatcher.Invoke(() => dialog = new ErrorDialog());
            // Although YesNo is asked for, the error dialog shows only OK, and its 1 s timeout
            // reports No, the default passed in.
            Show(dialog, 1, DialogBoxButton.YesNo, MessageBoxResult.No);

            Assert.Equal(System.Windows.Visibility.Visible, Visibility(dialog, "OkButton"));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(dialog, "YesButton"));
            Assert.True(Phones.Until(dispatcher, () => results.Count > 0));
            Assert.Equal(new[] { MessageBoxResult.No }, results);
        }
    }
}
