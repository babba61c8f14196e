// Stand-in for the SmartMad ad SDK's AdView. It reaches no ad network: a view asks for its ad when it is
// loaded and answers success when it was given an application id and a position id, failure otherwise;
// a tap opens its full-screen ad, which the user then closes.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartMad.Ads.WindowsPhone7.WPF
{
    public enum AdViewEventCode
    {
        AD_SUCCEEDED,
        AD_FAILED
    }

    public class AdViewEventArgs : EventArgs
    {
        public AdViewEventCode code { get; internal set; }
    }

    public class AdViewFullscreenEventArgs : EventArgs
    {
        public bool fullscreen { get; internal set; }
    }

    public class AdView : UserControl
    {
        private static string mApplicationID;

        public delegate void AdViewEventChanged(object sender, AdViewEventArgs args);
        public delegate void AdViewFullscreenEventChanged(object sender, AdViewFullscreenEventArgs args);

        public event AdViewEventChanged AdViewEvent;
        public event AdViewFullscreenEventChanged AdViewFullscreenEvent;

        public AdView()
        {
            Loaded += (sender, e) => RequestAd();
            Tap += (sender, e) => ShowFullscreen();
        }

        public string AdPositionID { get; set; }
        public bool IsDebugMode { get; set; }
        public int AdInterval { get; set; }

        public static void SetApplicationID(string applicationID)
        {
            mApplicationID = applicationID;
        }

        private void RequestAd()
        {
            bool received = !string.IsNullOrEmpty(mApplicationID) && !string.IsNullOrEmpty(AdPositionID);
            Console.WriteLine("SmartMad AdView: app " + mApplicationID + ", position " + AdPositionID + (received ? ": ad received" : ": no ad"));
            Dispatcher.BeginInvoke(() =>
            {
                if (AdViewEvent != null)
                {
                    AdViewEvent(this, new AdViewEventArgs { code = received ? AdViewEventCode.AD_SUCCEEDED : AdViewEventCode.AD_FAILED });
                }
            });
        }

        private void ShowFullscreen()
        {
            Console.WriteLine("SmartMad AdView: full-screen ad opened and closed");
            if (AdViewFullscreenEvent != null)
            {
                AdViewFullscreenEvent(this, new AdViewFullscreenEventArgs { fullscreen = true });
                AdViewFullscreenEvent(this, new AdViewFullscreenEventArgs { fullscreen = false });
            }
        }
    }
}

namespace mobi.smartmad.ads
{
    internal class NamespaceMarker
    {
    }
}
