/*
 * Wraps one AirAD view, shared across the whole process, as an ad adapter. GetAdView creates the
 * view on first use, records the calling adapter as the current one and sets the application code.
 * The SDK's global events are hooked once and routed to whichever adapter called GetAdView most
 * recently, so AdSuccess, AdFailure, AdClick and the fullscreen callbacks land on that adapter.
 * The view, the current adapter and the handler flag are static and shared by every instance.
 * NewAd asks the shared view for a fresh ad, and SetManualRefreshAdVisible hides it.
 */
using System;
using System.Windows;
using Mt.airAD.WindowsPhone;
using Mt.airAD.WindowsPhone.Models;
using Mt.airAD.WindowsPhone.Views;
using MelteRa.Classes;




namespace MelteRa.Adapters
{
    class AirAdAdapter : BaseAdapter
    {

        /// <summary>
        /// Static because AirAD events are global. The handlers are attached only once per process
        /// and pass each event on to the adapter that last asked for the view.
        /// </summary>
        static bool hasInitHandler = false;
        /// <summary>
        /// Target of every forwarded SDK event; any instance replaces it each time it calls
        /// GetAdView.
        /// </summary>
        static AirAdAdapter mCurrentAdapter;
        /// <summary>
        /// One view shared by all instances; created by the first GetAdView call and reused
        /// afterwards.
        /// </summary>
        static AirADView mAirADView;
        /// <summary>
        /// If GetAirAdView returned null, setting AppCode throws, the catch returns null, and the
        /// next call tries to create the view again; callers must handle a null element.
        /// </summary>
        internal override UIElement GetAdView()
        {
            try
            {
                if (mAirADView == null)
                {
                    mAirADView = GetAirAdView();

                }
                // Set before returning, so from now on the static event handlers report to this
                // instance.
                mCurrentAdapter = this;
                AdView = mAirADView;

                #region
                // Debug mode uses a fixed application code instead of applicationId.
                if (IsDebugMode)
                {
                    mAirADView.AppCode = "123456789";// 应用的唯一标识
                }
                else
                {
                    mAirADView.AppCode = applicationId;
                }
                #endregion

                return mAirADView;
            }
            catch
            {
                return null;
            }
           
        }

        /// <summary>
        /// Hides the shared view, which the load-completed handler makes visible again; if the view
        /// was never created, the exception is swallowed.
        /// </summary>
        internal override void SetManualRefreshAdVisible()
        {
            try
            {
                mAirADView.Visibility = Visibility.Collapsed;
            }
            catch {

            }
        }

        /// <summary>
        /// Does nothing until GetAdView has created the shared view; exceptions from the SDK are
        /// swallowed.
        /// </summary>
        internal override void NewAd()
        {
            if (mAirADView != null)
            {
                try
                {
                    mAirADView.NewAD();
                }
                catch { }
                
            }
        }




        /// <summary>
        /// Builds and configures a new view and registers the global handlers, returning null on
        /// any exception; AdView is set here and set again by GetAdView.
        /// </summary>
        AirADView GetAirAdView()
            {
                try
                {
                    AirADView airADView = new AirADView();// 新建一个airADView对象
                    AdView = airADView;
                    airADView.BackgroundMode = AirADViewBGState.Show;// 设置内部是否显示背景图

                    #region

                    try
                    {
                        // GPS is off when the reported device name matches the emulator name and
                        // on for any other device; if reading the device info throws, the SDK's
                        // default setting stays.
                        if ("XDeviceEmulator".Equals(CommonUtil.mDeviceInfo.DeviceName))
                        {
                            airADView.EnabledGPS = false;
                        }
                        else
                        {
                            airADView.EnabledGPS = true;
                        }
                    }
                    catch { }

                    #endregion


                    airADView.EnabledDebug = true; // 在控制台显示airAD SDK的调试信息. Release版本请关闭该选项
                    // 设置广告刷新模式
                    airADView.AirADRefreshMode = RefreshMode.Random;

                    // AddHandler checks the static flag, so however many views are created, the
                    // handlers are attached once per process.
                    AddHandler();
                   
                    return airADView;
                }
                catch
                {
                    return null;
                }
            
            }

        void AddHandler()
        {
            // Without this flag each new view would add another set of handlers, and every event
            // would be forwarded several times.
            if(!hasInitHandler)
            {
                 AirADEventHandlers.AirADContentLoaded += new EventHandler(AirADEventHandlers_AirADContentLoaded);
                AirADEventHandlers.AirADContentUnloaded += new EventHandler(AirADEventHandlers_AirADContentUnloaded);
                AirADEventHandlers.AirADClicked += new EventHandler(AirADEventHandlers_AirADClicked);
                AirADEventHandlers.AirADReceived += new EventHandler(AirADEventHandlers_AirADReceived);
                AirADEventHandlers.AirADReceivedError += new EventHandler<ReceivedErrorEventArgs>(AirADEventHandlers_AirADReceivedError);
                AirADEventHandlers.AirADLoadCompleted += new EventHandler(AirADEventHandlers_AirADLoadCompleted);
                hasInitHandler = true;
            }
           
        }

        /// <summary>
        /// Like every handler here, it ignores the instance it was registered on and forwards to
        /// mCurrentAdapter.
        /// </summary>
        void AirADEventHandlers_AirADContentLoaded(object sender, EventArgs e)
        {
            mCurrentAdapter.AdFullscreenOpend();
        }

         void AirADEventHandlers_AirADContentUnloaded(object sender, EventArgs e)
        {
            mCurrentAdapter.AdFullscreenClosed();
        }

         void AirADEventHandlers_AirADLoadCompleted(object sender, EventArgs e)
         {
             //Use mAirADView.Visibility instead of (AirADView)sender.Visibility
             //because sender.Visibility causes the app to crash in some circumstances
             try
             {
                 mAirADView.Visibility = System.Windows.Visibility.Visible;
             }
             catch (Exception)
             {
                 
             }
             // Success is reported even if setting the visibility threw.
             mCurrentAdapter.AdSuccess();
        }


        private void AirADEventHandlers_AirADClicked(object sender, EventArgs e)
        {
            mCurrentAdapter.AdClick();

        }

        /// <summary>
        /// Receiving an ad is not reported; success waits for the load-completed event.
        /// </summary>
        private void AirADEventHandlers_AirADReceived(object sender, EventArgs e)
        {
        }

        private void AirADEventHandlers_AirADReceivedError(object sender, ReceivedErrorEventArgs e)
        {
            mCurrentAdapter.AdFailure();
        }


    }
}
