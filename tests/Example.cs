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

        internal static AdServerProcess Server
        {
            get { return mServer ?? (mServer = AdServerProcess.Start()); }
        }

        /// <summary>
        /// Starts the example and waits for its banner's first ad.
        /// </summary>
        internal static Phone Start()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
            Phone phone = Device.Start(AdServerProcess.Path("ExampleApp"));
            Device.Until(() => Device.Output.Contains("GHAdSuccess: Html 成功"), "the banner's ad");
            return phone;
        }

        /// <summary>
        /// The page's SeldaDor leaves the page, takes another AdUnitId and is put back.
        /// </summary>
        internal static void Reload(string unit)
        {
            Dispatcher.UI.Invoke(() =>
            {
                PhoneApplicationPage page = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
                StackPanel root = (StackPanel)page.FindName("LayoutRoot");
                SeldaDor banner = (SeldaDor)page.FindName("AdBanner");
                root.Children.Remove(banner);
                banner.AdUnitId = unit;
                root.Children.Insert(0, banner);
            });
        }
    }
}
