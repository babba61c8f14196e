// Stand-in for the phone's WebBrowser control (Microsoft.Phone.Controls). It renders nothing: it fetches
// a page over HTTP (through the proxy setting that HttpWebRequest honours), takes a string as the page,
// raises ScriptNotify for each window.external.notify('...') of the page's inline script, and lets the
// host follow a link of the page.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : EventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class WebBrowser : Control
    {
        private static readonly Regex Script = new Regex(@"<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Notify = new Regex(@"window\.external\.notify\(\s*(['""])(.*?)\1\s*\)", RegexOptions.Singleline);

        public bool IsScriptEnabled { get; set; }

        public Uri Source { get; private set; }

        internal string Html { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            NavigatingEventArgs args = new NavigatingEventArgs(uri);
            if (Navigating != null)
            {
                Navigating(this, args);
            }
            if (args.Cancel)
            {
                return;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.BeginGetResponse(result =>
            {
                try
                {
                    using (WebResponse response = request.EndGetResponse(result))
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string html = reader.ReadToEnd();
                        Dispatcher.BeginInvoke(() => Show(uri, html));
                    }
                }
                catch (Exception)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (NavigationFailed != null)
                        {
                            NavigationFailed(this, new NavigationFailedEventArgs());
                        }
                    });
                }
            }, null);
        }

        public void NavigateToString(string html)
        {
            Dispatcher.BeginInvoke(() => Show(null, html));
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            Console.WriteLine("WebBrowser: script " + scriptName + "(" + string.Join(", ", args) + ")");
            // No script runs and the result is always null, whereas the phone's control calls the
            // page's function and returns its result.
            return null;
        }

        /// <summary>
        /// The user taps a link of the page.
        /// </summary>
        internal void FollowLink(string url)
        {
            Navigate(new Uri(url, UriKind.Absolute));
        }

        private void Show(Uri uri, string html)
        {
            Source = uri;
            Html = html;
            if (Navigated != null)
            {
                Navigated(this, new NavigationEventArgs());
            }
            if (!IsScriptEnabled)
            {
                return;
            }
            foreach (Match script in Script.Matches(html))
            {
                foreach (Match call in Notify.Matches(script.Groups[1].Value))
                {
                    if (ScriptNotify != null)
                    {
                        // Values come only from notify calls written with literal strings in the
                        // markup, raised in order after Navigated, whereas on the phone notify
                        // fires as the page's script runs.
                        ScriptNotify(this, new NotifyEventArgs(call.Groups[2].Value));
                    }
                }
            }
        }
    }
}
