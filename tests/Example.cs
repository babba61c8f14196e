using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelteRa;
using Microsoft.Phone.Controls;
using PhoneHost;

namespace Tests
{
    /// <summary>
    /// The library's example app in the phone host, against the ad server stand-in.
    /// </summary>
    internal static class Example
    {
        private static AdServerProcess mServer;

        /// <summary>
        /// The shared ad server, with the proxy set to it.
        /// </summary>
        internal static AdServerProcess UseServer()
        {
            if (mServer == null)
            {
                mServer = AdServerProcess.Start();
            }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + mServer.Port);
            return mServer;
        }

        /// <summary>
        /// Starts the example and waits for its banner's first ad.
        /// </summary>
        internal static Phone Start()
        {
            UseServer();
            Phone phone = Device.Start(AdServerProcess.Path("ExampleApp"));
            Device.Until(() =>
            {
                bool shown = false;
                Dispatcher.UI.Invoke(() => shown = Banner().X_AdsContainer.Children.Any(ad => ad.Visibility == Visibility.Visible));
                return shown;
            }, "the banner's ad");
            return phone;
        }

        /// <summary>
        /// The SeldaDor of the page shown (on the UI thread).
        /// </summary>
        internal static SeldaDor Banner()
        {
            return (SeldaDor)((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content).FindName("AdBanner");
        }

        /// <summary>
        /// The page's SeldaDor leaves the page, takes another AdUnitId and is put back.
        /// </summary>
        internal static void Reload(string unit)
        {
            Dispatcher.UI.Invoke(() =>
            {
                SeldaDor banner = Banner();
                StackPanel root = (StackPanel)((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content).FindName("LayoutRoot");
                root.Children.Remove(banner);
                banner.AdUnitId = unit;
                root.Children.Insert(0, banner);
            });
        }
    }
}
