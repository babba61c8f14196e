/*
 * Adapts one MSN ad control, shared across the whole process, to the adapter callbacks. The first
 * GetAdView creates the control, binds it to the page currently shown in the root frame and
 * initialises it with applicationId and zero margins; later instances reuse it. Its receive, fail,
 * present and dismiss events map to AdSuccess, AdFailure, AdFullscreenOpend and AdFullscreenClosed
 * on the instance that created it. NewAd asks the control for another ad before running the base
 * behaviour.
 */
using System.Windows;

using MelteRa.Classes;

using Microsoft.Phone.Controls;
using Com.MSN.Ads.WindowsPhone7.SDK.View;



namespace MelteRa.Adapters
{
    class MsnAdapter : BaseAdapter
    {
        /// <summary>
        /// Shared across instances, so its events reach the adapter whose GetAdControl created it,
        /// not later adapters.
        /// </summary>
        static Com.MSN.Ads.WindowsPhone7.SDK.View.AdControl adControl;
        internal override UIElement GetAdView()
        {
            if (adControl == null)
            {
                adControl = GetAdControl();
            }

            return adControl;
        }

        Com.MSN.Ads.WindowsPhone7.SDK.View.AdControl GetAdControl()
        {
            Thickness thickness = new Thickness();
            thickness.Left = 0;
            thickness.Top = 0;
            thickness.Right = 0;
            thickness.Bottom = 0;
            // Throws if the root visual is not a PhoneApplicationFrame, because rf is then null.
            PhoneApplicationFrame rf = Application.Current.RootVisual as PhoneApplicationFrame;

            PhoneApplicationPage pageContainer = rf.Content as PhoneApplicationPage;

            AdControl adControl =
                new Com.MSN.Ads.WindowsPhone7.SDK.View.AdControl(pageContainer);
            adControl.InitAd(thickness, applicationId);


            
            adControl.AdReveiceEvent += adControl_AdReveiceEvent;
            adControl.AdFailedEvent += adControl_AdFailedEvent;
            adControl.LeaveApplicationEvent += LeaveApplicationHandler;
            adControl.PresentScreenEvent += adControl_PresentScreenEvent;
            adControl.DismissScreenEvent += adControl_DismissScreenEvent;
    
            // Only the creating instance gets AdView set; later instances that return the shared
            // control leave their own AdView unchanged.
            AdView = adControl;

            return adControl;
        }

        /// <summary>
        /// LoadAd runs only once the control exists; the base NewAd runs in either case.
        /// </summary>
        internal override void NewAd()
        {
            if (adControl != null)
            {
                adControl.LoadAd();
            }
            base.NewAd();
        }




        public void adControl_AdReveiceEvent(AdControl adControl)
        {
           AdSuccess();
        }

        public void adControl_AdFailedEvent(ErrorCode errorCode, AdControl adControl)
        {
            AdFailure();
        }

        public void adControl_PresentScreenEvent(AdControl adControl)
        {
            AdFullscreenOpend();
        }

        public void adControl_DismissScreenEvent(AdControl adControl)
        {
            AdFullscreenClosed();
        }

        public void LeaveApplicationHandler(AdControl adControl)
        {
            // this handle method does nothing.
        }
    }
}
