// Stand-in for the phone: boots the app as the phone does (manifest, App, Launching, first page) and
// carries out the user's gestures on the page shown; Program and the tests both drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace PhoneHost
{
    public class Gestures
    {
        private readonly TextWriter output;
        private Dispatcher dispatcher;
        private VoiceTranslator.App app;
        private bool ended;

        public Gestures(TextWriter output)
        {
            this.output = TextWriter.Synchronized(output);
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        public PhoneApplicationPage Page
        {
            get { return app.RootFrame.Content as PhoneApplicationPage; }
        }

        public bool Ended
        {
            get { return ended; }
        }

        /// <summary>
        /// Reads the first page from the app's manifest, creates App on a new UI thread, creates
        /// the tiles' folder in the app's store, raises Launching and opens the first page.
        /// </summary>
        public void Boot()
        {
            XDocument manifest = XDocument.Load(Path.Combine(Devices.AppFolder, "Properties", "WMAppManifest.xml"));
            string firstPage = null;
            foreach (XElement task in manifest.Descendants("DefaultTask"))
                firstPage = "/" + (string)task.Attribute("NavigationPage");

            Phone.Reported += Print;
            Phone.Ended += End;
            dispatcher = Phone.StartUIThread();
            dispatcher.Invoke(() =>
            {
                app = new VoiceTranslator.App();
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    store.CreateDirectory("Shared/ShellContent");
                PhoneApplicationService.Current.RaiseLaunching();
                app.RootFrame.Navigate(new Uri(firstPage, UriKind.Relative));
            });
            // The frame navigates on a later pass of the UI thread, as the phone does.
            dispatcher.Invoke(() => { });
        }

        /// <summary>
        /// Carries out one gesture; false once the user quits or the app has ended.
        /// </summary>
        public bool Run(string line)
        {
            string[] words = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (ended || words.Length == 0)
                return !ended;

            string rest = line.Trim().Substring(words[0].Length).Trim();
            UIElement element = null;
            if (words[0] == "tap" || words[0] == "hold" || words[0] == "type" || words[0] == "enter")
            {
                dispatcher.Invoke(() => element = Page.FindName(words[1]) as UIElement);
                if (element == null)
                {
                    output.WriteLine("nothing named " + words[1] + " on the page");
                    return true;
                }
            }

            switch (words[0])
            {
                case "tap":
                    dispatcher.Invoke(() => Phone.Tap(element));
                    break;
                case "hold":
                    dispatcher.Invoke(() => Phone.Press(element));
                    Thread.Sleep(Seconds(words[2]));
                    dispatcher.Invoke(() => Phone.Release(element));
                    break;
                case "type":
                    dispatcher.Invoke(() => ((TextBox)element).Text = words.Length > 2 ? words[2] : "");
                    break;
                case "enter":
                    dispatcher.Invoke(() => Phone.Key(element, Key.Enter));
                    break;
                case "appbar":
                    dispatcher.Invoke(() => ((ApplicationBarIconButton)Page.ApplicationBar.Buttons[int.Parse(words[1]) - 1]).PerformClick());
                    break;
                case "menu":
                    dispatcher.Invoke(() => ((ApplicationBarMenuItem)Page.ApplicationBar.MenuItems[int.Parse(words[1]) - 1]).PerformClick());
                    break;
                case "pick":
                    dispatcher.Invoke(() => Pick(rest));
                    break;
                case "back":
                    dispatcher.Invoke(() => Phone.Back(app.RootFrame));
                    break;
                case "shutter":
                    dispatcher.Invoke(() =>
                    {
                        if (words[1] == "press")
                            Devices.PressShutter();
                        else
                            Devices.ReleaseShutter();
                    });
                    break;
                case "mic":
                    Devices.FeedMicrophone(rest);
                    break;
                case "gps":
                    Devices.ReportPosition(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "music":
                    Devices.MusicPlaying = words[1] == "on";
                    break;
                case "answer":
                    Phone.NextMessageBoxResult = words[1] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    break;
                case "open":
                    dispatcher.Invoke(() => app.RootFrame.Navigate(new Uri(rest, UriKind.Relative)));
                    break;
                case "wait":
                    Thread.Sleep(Seconds(words[1]));
                    break;
                case "screen":
                    dispatcher.Invoke(() => output.Write(Screen()));
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("unknown gesture: " + line);
                    break;
            }
            // What the gesture queued, such as a navigation, runs before the next one.
            dispatcher.Invoke(() => { });
            return !ended;
        }

        /// <summary>
        /// Raises Closing, unless the app has already ended, and stops its UI thread.
        /// </summary>
        public void Close()
        {
            if (!ended)
                dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
            dispatcher.InvokeShutdown();
            Phone.Reported -= Print;
            Phone.Ended -= End;
        }

        /// <summary>
        /// Each visible named element with its text or content, then the application bar.
        /// </summary>
        public string Screen()
        {
            StringBuilder screen = new StringBuilder();
            Describe(Page.Content, screen);
            IApplicationBar bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                for (int i = 0; i < bar.Buttons.Count; i++)
                {
                    ApplicationBarIconButton button = (ApplicationBarIconButton)bar.Buttons[i];
                    screen.AppendLine(string.Format("appbar {0}: {1}{2}", i + 1, button.Text, button.IsEnabled ? "" : " (disabled)"));
                }
                for (int i = 0; i < bar.MenuItems.Count; i++)
                    screen.AppendLine(string.Format("menu {0}: {1}", i + 1, ((ApplicationBarMenuItem)bar.MenuItems[i]).Text));
            }
            return screen.ToString();
        }

        private void Describe(UIElement item, StringBuilder screen)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element == null || element.Visibility != Visibility.Visible)
                return;

            if (!string.IsNullOrEmpty(element.Name))
            {
                string text = null;
                if (element is TextBox)
                    text = ((TextBox)element).Text;
                else if (element is TextBlock)
                    text = ((TextBlock)element).Text;
                else if (element is ContentControl && !(((ContentControl)element).Content is UIElement))
                    text = Convert.ToString(((ContentControl)element).Content);
                screen.AppendLine(element.Name + (text != null ? ": " + text.Replace("\r\n", " ") : "")
                    + (element.Opacity < 1 ? string.Format(CultureInfo.InvariantCulture, " (opacity {0:0.##})", element.Opacity) : ""));
                if (element is ItemsControl && ((ItemsControl)element).ItemsSource != null)
                    foreach (object shown in ((ItemsControl)element).ItemsSource)
                        screen.AppendLine("  " + string.Join(" ", Values(shown, ((ItemsControl)element).ItemTemplate)));
                if (element is LongListSelector)
                    foreach (IEnumerable group in ((LongListSelector)element).ItemsSource)
                    {
                        List<string> names = new List<string>();
                        foreach (object shown in group)
                            names.Add(string.Join(" ", Values(shown, ((LongListSelector)element).ItemTemplate)));
                        screen.AppendLine("  " + string.Join(", ", names));
                    }
            }

            foreach (UIElement child in Phone.Children(element))
                Describe(child, screen);
        }

        /// <summary>
        /// Taps the item of that name in the language list shown.
        /// </summary>
        private void Pick(string name)
        {
            LongListSelector list = Find<LongListSelector>(Page.Content);
            if (list != null)
                foreach (IEnumerable group in list.ItemsSource)
                    foreach (object item in group)
                        if (Values(item, list.ItemTemplate).Contains(name))
                        {
                            list.SelectedItem = item;
                            Phone.Tap(list);
                            return;
                        }
            output.WriteLine("no " + name + " in a list shown");
        }

        private static T Find<T>(UIElement element) where T : UIElement
        {
            if (element == null || element.Visibility != Visibility.Visible || element is T)
                return element as T;
            foreach (UIElement child in Phone.Children(element))
            {
                T found = Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// An item as its template shows it: the values of the paths it binds.
        /// </summary>
        private static List<string> Values(object item, DataTemplate template)
        {
            List<string> values = new List<string>();
            foreach (string path in template.Paths)
                values.Add(Convert.ToString(item.GetType().GetProperty(path).GetValue(item)));
            return values;
        }

        private static TimeSpan Seconds(string text)
        {
            return TimeSpan.FromSeconds(double.Parse(text, CultureInfo.InvariantCulture));
        }

        private void Print(string line)
        {
            output.WriteLine("phone: " + line);
        }

        private void End(Exception e)
        {
            ended = true;
            output.WriteLine("the app has ended" + (e != null ? ": " + e.Message : ""));
        }
    }
}
