// Stand-in for the MSN ad SDK's AdControl. It reaches no ad network: the control asks for its ad when it
// is told to (LoadAd) and answers success when it was given an application id, failure otherwise; a tap
// opens its full-screen ad, which the user then closes.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Com.MSN.Ads.WindowsPhone7.SDK.View
{
    public enum ErrorCode
    {
        NoAd
    }

    public class AdControl : UserControl
    {
        private string mApplicationId;

        public AdControl(PhoneApplicationPage page)
        {
            Tap += (sender, e) => ShowFullscreen();
        }

        public event Action<AdControl> AdReveiceEvent;
        public event Action<ErrorCode, AdControl> AdFailedEvent;
        public event Action<AdControl> LeaveApplicationEvent;
        public event Action<AdControl> PresentScreenEvent;
        public event Action<AdControl> DismissScreenEvent;

        public void InitAd(Thickness margin, string applicationId)
        {
            Margin = margin;
            mApplicationId = applicationId;
        }

        public void LoadAd()
        {
            bool received = !string.IsNullOrEmpty(mApplicationId);
            Console.WriteLine("MSN AdControl: app " + mApplicationId + (received ? ": ad received" : ": no ad"));
            Dispatcher.BeginInvoke(() =>
            {
                if (received && AdReveiceEvent != null)
                {
                    AdReveiceEvent(this);
                }
                else if (!received && AdFailedEvent != null)
                {
                    AdFailedEvent(ErrorCode.NoAd, this);
                }
            });
        }

        private void ShowFullscreen()
        {
            Console.WriteLine("MSN AdControl: full-screen ad opened and closed");
            if (PresentScreenEvent != null)
            {
                PresentScreenEvent(this);
            }
            if (DismissScreenEvent != null)
            {
                DismissScreenEvent(this);
            }
        }
    }
}
