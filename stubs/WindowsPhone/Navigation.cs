// Stand-in for the Windows Phone runtime: pages, the frame and page-to-page navigation.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
    }

    public class NavigationContext
    {
        public NavigationContext()
        {
            QueryString = new Dictionary<string, string>();
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        internal Uri Uri;

        public Page()
        {
            NavigationContext = new NavigationContext();
        }

        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; private set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<PhoneApplicationPage> _backStack = new List<PhoneApplicationPage>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        // As on the phone, the page comes later, queued on the UI thread.
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            // When the back stack is empty this does nothing. The phone's GoBack throws
            // InvalidOperationException when CanGoBack is false.
            if (CanGoBack)
            {
                PhoneApplicationPage page = _backStack[_backStack.Count - 1];
                Show(page, page.Uri, NavigationMode.Back);
            }
        }

        private void NavigateNow(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            Type type = WindowsPhone.Xaml.FindPageType(parts[0]);
            if (type == null)
            {
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs();
                failed.Uri = source;
                failed.Exception = new InvalidOperationException("No page for " + source);
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, failed);
                }
                return;
            }
            PhoneApplicationPage page = null;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
            }
            page.Uri = source;
            if (parts.Length > 1)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0)
                    {
                        page.NavigationContext.QueryString[Uri.UnescapeDataString(pair.Substring(0, i))] = Uri.UnescapeDataString(pair.Substring(i + 1));
                    }
                }
            }
            Show(page, source, NavigationMode.New);
        }

        private void Show(PhoneApplicationPage page, Uri uri, NavigationMode mode)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null)
            {
                NavigatingCancelEventArgs navigating = new NavigatingCancelEventArgs(uri, mode);
                old.OnNavigatingFrom(navigating);
                if (navigating.Cancel)
                {
                    return;
                }
                old.OnNavigatedFrom(new NavigationEventArgs(page, uri, mode));
                if (mode == NavigationMode.New)
                {
                    _backStack.Add(old);
                }
            }
            if (mode == NavigationMode.Back)
            {
                _backStack.Remove(page);
            }
            Content = page;
            page.NavigationService = new NavigationService(this);
            NavigationEventArgs args = new NavigationEventArgs(page, uri, mode);
            page.OnNavigatedTo(args);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            WindowsPhone.Phone.RaiseLoaded(page);
        }
    }
}
