// Stand-in for the Windows Phone runtime: the bridge through which the host drives the phone and hears from it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace WindowsPhone
{
    public static class Phone
    {
        public static event Action<string> Reported;
        public static event Action<Exception> Ended;
        public static MessageBoxResult? NextMessageBoxResult;

        public static void Report(string line)
        {
            if (Reported != null)
            {
                Reported(line);
            }
        }

        public static Dispatcher StartUIThread()
        {
            return Dispatcher.Start();
        }

        public static void Press(UIElement e)
        {
            ButtonBase button = e as ButtonBase;
            if (button != null)
            {
                button.IsPressed = true;
            }
            e.RaiseMouseLeftButtonDown();
        }

        public static void Release(UIElement e)
        {
            ButtonBase button = e as ButtonBase;
            bool click = button != null && button.IsPressed;
            if (button != null)
            {
                button.IsPressed = false;
            }
            e.RaiseMouseLeftButtonUp();
            if (click)
            {
                button.RaiseClick();
            }
        }

        public static void Tap(UIElement e)
        {
            if (e is ButtonBase)
            {
                Press(e);
                Release(e);
            }
            e.RaiseTap();
        }

        public static void Key(UIElement e, Key key)
        {
            e.RaiseKeyDown(key);
        }

        public static void Back(PhoneApplicationFrame frame)
        {
            CancelEventArgs args = new CancelEventArgs();
            PhoneApplicationPage page = frame.Content as PhoneApplicationPage;
            if (page != null)
            {
                page.RaiseBackKeyPress(args);
            }
            if (args.Cancel)
            {
                return;
            }
            if (frame.CanGoBack)
            {
                frame.GoBack();
            }
            else
            {
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseClosing();
                End(null);
            }
        }

        // The element's direct children: Panel.Children, Content, Child, the UIElements among Items.
        public static List<UIElement> Children(object element)
        {
            List<UIElement> children = new List<UIElement>();
            object child = null;
            if (element is Panel)
            {
                children.AddRange(((Panel)element).Children);
            }
            else if (element is ItemsControl)
            {
                foreach (object item in ((ItemsControl)element).Items)
                {
                    if (item is UIElement)
                    {
                        children.Add((UIElement)item);
                    }
                }
            }
            else if (element is ContentControl)
            {
                child = ((ContentControl)element).Content;
            }
            else if (element is UserControl)
            {
                child = ((UserControl)element).Content;
            }
            else if (element is Border)
            {
                child = ((Border)element).Child;
            }
            else if (element is Popup)
            {
                child = ((Popup)element).Child;
            }
            if (child is UIElement)
            {
                children.Add((UIElement)child);
            }
            return children;
        }

        // Raises Loaded once on every element of the tree.
        internal static void RaiseLoaded(UIElement element)
        {
            FrameworkElement e = element as FrameworkElement;
            if (e != null && !e.WasLoaded)
            {
                e.RaiseLoaded();
            }
            foreach (UIElement child in Children(element))
            {
                RaiseLoaded(child);
            }
        }

        // An exception escaped a callback on the UI thread.
        internal static void Escaped(Exception e)
        {
            bool handled = false;
            try
            {
                handled = Application.Current != null && Application.Current.RaiseUnhandledException(e);
            }
            catch (Exception inner)
            {
                e = inner;
            }
            if (!handled)
            {
                End(e);
            }
        }

        internal static void End(Exception e)
        {
            if (Ended != null)
            {
                Ended(e);
            }
            if (Dispatcher.Current != null)
            {
                Dispatcher.Current.InvokeShutdown();
            }
        }
    }
}
