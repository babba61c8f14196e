// Stand-in for the phone's part in running an app: it creates the app's Application class on the UI
// thread, raises Launching, navigates the frame to the DefaultTask page of the app's WMAppManifest.xml,
// then takes the user's gestures: show, tap NAME|TEXT [URL], select NAME INDEX, back, wait SECONDS, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        private readonly PhoneApplicationFrame mFrame;

        private Phone(PhoneApplicationFrame frame)
        {
            mFrame = frame;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PhoneHost APP.dll");
                return 2;
            }
            Phone phone = Start(args[0]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!phone.Do(line))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("PhoneHost: " + line + ": " + (ex.InnerException ?? ex).Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts the app of the given assembly and shows its first page.
        /// </summary>
        public static Phone Start(string appPath)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(appPath));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Assembly app = Assembly.LoadFrom(Path.GetFullPath(appPath));
            Type appType = app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            string page = XDocument.Load(Path.Combine(dir, "WMAppManifest.xml")).Descendants()
                .First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            PhoneApplicationFrame frame = null;
            Dispatcher.UI.Invoke(() =>
            {
                Activator.CreateInstance(appType);
                frame = PhoneApplicationFrame.Created;
                if (PhoneApplicationService.Current != null)
                {
                    PhoneApplicationService.Current.RaiseLaunching();
                }
                frame.Navigate(new Uri("/" + page, UriKind.Relative));
            });
            Phone phone = new Phone(frame);
            phone.Settle();
            return phone;
        }

        /// <summary>
        /// Carries out one gesture; false when the app has ended.
        /// </summary>
        public bool Do(string gesture)
        {
            string[] words = gesture.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            bool running = true;
            switch (words[0])
            {
                case "show":
                    Console.Write(Show());
                    break;
                case "tap":
                    Dispatcher.UI.Invoke(() =>
                    {
                        UIElement element = Find(words[1]);
                        if (words.Length > 2)
                        {
                            ((WebBrowser)element).FollowLink(words[2]);
                        }
                        else
                        {
                            element.OnTap();
                        }
                    });
                    break;
                case "select":
                    Dispatcher.UI.Invoke(() => ((ListBox)Find(words[1])).SelectedIndex = int.Parse(words[2]));
                    break;
                case "back":
                    Dispatcher.UI.Invoke(() =>
                    {
                        // No BackKeyPress is raised before going back or closing, so a page can't
                        // cancel Back here as it can on the phone.
                        if (mFrame.CanGoBack)
                        {
                            mFrame.GoBack();
                        }
                        else
                        {
                            running = false;
                            if (PhoneApplicationService.Current != null)
                            {
                                PhoneApplicationService.Current.RaiseClosing();
                            }
                        }
                    });
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown gesture: " + words[0]);
                    break;
            }
            Settle();
            return running;
        }

        /// <summary>
        /// The page's tree, an element a line: type, name, text or content, items and selection,
        /// checked, visibility.
        /// </summary>
        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            Dispatcher.UI.Invoke(() => Describe(sb, (FrameworkElement)mFrame.Content, 0));
            return sb.ToString();
        }

        /// <summary>
        /// Waits until the UI thread has done what is queued so far, and what that work queued in turn
        /// (a tap queues a navigation, whose new page queues its ad views' answers).
        /// </summary>
        public void Settle()
        {
            Dispatcher.UI.Invoke(() => { });
            Dispatcher.UI.Invoke(() => { });
        }

        private UIElement Find(string name)
        {
            FrameworkElement page = (FrameworkElement)mFrame.Content;
            UIElement found = page.FindName(name) as UIElement ?? All(page).FirstOrDefault(e => e.GetType().Name == name)
                ?? All(page).FirstOrDefault(e => TextOf(e) == name);
            if (found == null)
            {
                throw new ArgumentException("no element " + name + " on the page");
            }
            return found;
        }

        private static IEnumerable<FrameworkElement> All(FrameworkElement element)
        {
            yield return element;
            foreach (FrameworkElement child in element.LogicalChildren.OfType<FrameworkElement>())
            {
                foreach (FrameworkElement e in All(child))
                {
                    yield return e;
                }
            }
        }

        /// <summary>
        /// The text an element shows: a text block's text, or a control's content when that is a string.
        /// </summary>
        private static string TextOf(FrameworkElement element)
        {
            if (element is TextBlock)
            {
                return ((TextBlock)element).Text ?? string.Empty;
            }
            return element is ContentControl ? ((ContentControl)element).Content as string : null;
        }

        private static void Describe(StringBuilder sb, FrameworkElement element, int depth)
        {
            sb.Append(new string(' ', depth * 2)).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.Name))
            {
                sb.Append(" #").Append(element.Name);
            }
            string text = TextOf(element);
            if (text != null)
            {
                sb.Append(" \"").Append(text).Append('"');
            }
            if (element is ToggleButton)
            {
                sb.Append(((ToggleButton)element).IsChecked == true ? " checked" : " unchecked");
            }
            if (element is Popup)
            {
                sb.Append(((Popup)element).IsOpen ? " open" : " closed");
            }
            if (element is ItemsControl)
            {
                ItemsControl items = (ItemsControl)element;
                object selected = element is ListBox ? ((ListBox)element).SelectedItem : null;
                sb.Append(" [").Append(string.Join(", ", items.ItemList.Select(i => (i == selected ? "*" : "") + items.DisplayOf(i)))).Append(']');
            }
            if (element is WebBrowser)
            {
                WebBrowser browser = (WebBrowser)element;
                if (!double.IsNaN(browser.Width))
                {
                    sb.Append(' ').Append(browser.Width).Append('x').Append(browser.Height);
                }
                if (browser.Html != null)
                {
                    sb.Append(' ').Append(browser.Source != null ? browser.Source.ToString() : "(string)").Append(' ').Append(browser.Html);
                }
            }
            if (element.Visibility == Visibility.Collapsed)
            {
                sb.Append(" (collapsed)");
            }
            sb.AppendLine();
            foreach (FrameworkElement child in element.LogicalChildren.OfType<FrameworkElement>())
            {
                Describe(sb, child, depth + 1);
            }
        }
    }
}
