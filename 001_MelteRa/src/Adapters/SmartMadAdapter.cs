/*
 * Adapter that builds a SmartMad ad view and turns its load and full-screen events into the base
 * class callbacks.
 */
using System.Windows;
using SmartMad.Ads.WindowsPhone7.WPF;

namespace MelteRa.Adapters
{
    class SmartMadAdapter : BaseAdapter
    {
        internal override UIElement GetAdView()
        {
            // Any exception while creating or configuring the view makes this return null instead
            // of a view.
            try
            {
                // The application id is set on the view type itself, before any view is created.
                SmartMad.Ads.WindowsPhone7.WPF.AdView.SetApplicationID(applicationId);

                SmartMad.Ads.WindowsPhone7.WPF.AdView adView = new SmartMad.Ads.WindowsPhone7.WPF.AdView();
                this.AdView = adView;
                adView.AdPositionID = adUnitId;
                adView.IsDebugMode = IsDebugMode;
                adView.AdInterval = 100;
                adView.AdViewEvent += new SmartMad.Ads.WindowsPhone7.WPF.AdView.AdViewEventChanged(adView_AdViewEvent);
                adView.AdViewFullscreenEvent += new SmartMad.Ads.WindowsPhone7.WPF.AdView.AdViewFullscreenEventChanged(adView_AdViewFullscreenEvent);
                // Hooks the base press/release handlers so that IsClicked is set before
                // full-screen events are forwarded.
                AdviewClickListener(adView);
                return adView;
            }
            catch
            {
                return null;
            }
        }

        private void adView_AdViewFullscreenEvent(object sender, AdViewFullscreenEventArgs args)
        {
            if (IsClicked)//排除因预加载引起的网页打开问题
            {
                if (args.fullscreen)
                {
                    AdFullscreenOpend();
                }
                else
                {
                    AdFullscreenClosed();
                }
            }
        }

        private void adView_AdViewEvent(object sender, AdViewEventArgs args)
        {
            // Only success and failure codes are forwarded; every other code is ignored.
            if (args.code == AdViewEventCode.AD_SUCCEEDED)
            {
                AdSuccess();
            }
            else if (args.code == AdViewEventCode.AD_FAILED)
            {
                AdFailure();
            }
        }
    }
}
