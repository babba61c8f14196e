/*
 * Common base for ad network adapters. InitMembers must run before GetAdView, because subclasses
 * build their view from the ids and debug flag it stores, and results go back through the
 * protected Ad* helpers to the parent given to InitMembers. A click is a left press followed by a
 * left release on the view wired by AdviewClickListener, and isMoveOver tracks the press between
 * the two.
 */
using System.Windows;
using System.Windows.Input;
using System;

namespace MelteRa.Adapters
{
    abstract class BaseAdapter
    {
        protected string adUnitId;
        protected string applicationId;
        protected SeldaDor mParent;
        public bool isMoveOver;
        protected bool IsDebugMode;
        internal AdSettingsInfo AdSettings;
        protected bool IsClicked;
        internal UIElement AdView;

        abstract internal UIElement GetAdView();

        #region 接口

        /// <summary>
        /// adSettings must not be null; its debug flag is copied into IsDebugMode and the whole
        /// object is kept for click filtering.
        /// </summary>
        internal void InitMembers(string appId, string unitId, SeldaDor parent, AdSettingsInfo adSettings)
        {
            this.adUnitId = unitId;
            this.applicationId = appId;
            this.mParent = parent;
            IsDebugMode = adSettings.IsDebugMode;
            AdSettings = adSettings;
        }

        internal virtual void SetManualRefreshAdVisible()
        {
            
        }

        internal virtual void NewAd()
        {
        }

        #endregion        

        /// <summary>
        /// Subscribes the press/release pair; a null view is ignored, so no clicks are detected for
        /// it.
        /// </summary>
        protected void AdviewClickListener(UIElement adview) 
        {
            if (adview != null)
            {
                adview.MouseLeftButtonDown += new MouseButtonEventHandler(adView_MouseLeftButtonDown);
                adview.MouseLeftButtonUp += new MouseButtonEventHandler(adView_MouseLeftButtonUp);
            }
        }

        private void adView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMoveOver)
            {
                IsClicked = true;

                // IsClicked is set for every platform, but the click is reported only for platform
                // types listed in CommonUtil.BaseAdapterAdClickList.
                if (CommonUtil.BaseAdapterAdClickList.Contains(AdSettings.PlatformAdType))
                {
                    AdClick();
                }
                
                isMoveOver = false;
            }
        }

        private void adView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMoveOver = true;
        }                                

        protected void AdSuccess()
        {
            mParent.AdSuccess(this);
        }

        protected void AdFailure()
        {
            mParent.AdFailure(this);
        }

        protected void AdClick()
        {
            mParent.AdClickEvent(this);
        }

        protected void AdFullscreenOpend()
        {
            mParent.AdFullscreenOpend(this);
        }

        protected void AdFullscreenClosed()
        {
            mParent.AdFullscreenClosed(this);
        }
    }
}
