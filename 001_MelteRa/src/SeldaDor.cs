/*
 * A banner ad control: it asks an ad server for a description of the ad to show, puts the ad into
 * X_AdsContainer, and reports what happens through the GH events. GetAd builds the request URL
 * from mAdUnitId and sends it. GetAdCallback runs on a pool thread and reads the response headers
 * into mAdSettingsInfo. SetAd then shows either an ad network's SDK view through an adapter or an
 * HTML view, and it arms a one-shot refresh timer. Adapters report success, failure and clicks
 * back through the internal methods, which move the work onto the UI thread. TimerTick uses the
 * flags mIsPreviousTypeNoAd and mIsAdSuccessHandled to decide whether to request a new ad or to
 * count the current one as failed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Net;
using System.Windows.Threading;
using Microsoft.Phone.Net.NetworkInformation;
using System.IO;
using MelteRa.Adapters;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Collections.Generic;
using mobi.smartmad.ads;

namespace MelteRa
{
    public partial class SeldaDor : UserControl
    {
        /// <summary>
        /// Created once by StartPreLoad and read only by IsPreloadFinished.
        /// </summary>
        private Preload mPreload = null;

        /// <summary>
        /// The handlers below are raised by the methods in the Event region and by the close
        /// button; GHAdClosed is raised with null arguments.
        /// </summary>
        [Description("广告点击事件")]
        public event EventHandler<DescriptionEventArgs> GHAdClick;
        [Description("广告展示成功事件")]
        public event EventHandler<DescriptionEventArgs> GHAdSuccess;
        [Description("广告展示失败事件")]
        public event EventHandler<DescriptionEventArgs> GHAdFailure;
        [Description("广告点击后全屏广告展开事件")]
        public event EventHandler<DescriptionEventArgs> GHAdFullscreenOpend;
        [Description("广告点击后全屏广告关闭事件")]
        public event EventHandler<DescriptionEventArgs> GHAdFullscreenClosed;
        [Description("广告关闭事件，点击广告关闭按钮触发")]
        public event EventHandler<EventArgs> GHAdClosed;

        [Description("嵌入果合SDK的应用程序唯一标示，在果合网站上申请")]
        public string AdUnitId
        {
            // Goes through the dependency property so that a changed value reaches OnValueChanged,
            // which copies it into mAdUnitId.
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value);}
        }

        /// <summary>
        /// AdUnitId变更时，初始化该广告位的设置
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeldaDor view = o as SeldaDor;
            if (view != null)
            {
                // mAdUnitId, not the dependency property, is the value GetAd and the stat calls
                // read, so both must be kept in step here.
                string value = e.NewValue.ToString();
                view.mAdUnitId = value;
                view.InitAdUnitSettings(value);
            }
        }

        /// <summary>
        /// The default value is an empty string, and OnValueChanged is the change callback.
        /// </summary>
        private static readonly DependencyProperty AdUnitIdProperty =
            DependencyProperty.Register("AdUnitId", typeof(string), typeof(SeldaDor), new PropertyMetadata("", OnValueChanged));

        /// <summary>
        /// Passed as-is to CommonUtil.FormAdCallUrl on every GetAd; it may stay null.
        /// </summary>
        [Description("自主广告用到，自定义的投放目标（可以为空）")]
        public List<string> CustomerKeys;

        [Description("预加载是否完成")]
        public bool IsPreloadFinished
        {
            get {
                // After a no-ad response the result is false, even when an earlier preload had
                // finished.
                if (mIsPreviousTypeNoAd) {
                    return false;
                }
                // Set by ShowHtmlAd when the local preload info already contains the current
                // full-screen ad's id.
                if (IsContainsFullScreenAdid) {
                    return true;
                }
                return mPreload != null && mPreload.IsPreloadFinished; 
            }
        }

		/// <summary>
		/// Separates the first Loaded event from later ones, for example when the page is navigated
		/// back to.
		/// </summary>
		private bool _HasLoaded = false;

        /// <summary>
        /// 构造方法
        /// </summary>
        public SeldaDor()
        {
            Init();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="id">应用标识</param>
        public SeldaDor(string id)
        {
            // AdUnitId is set before Init, so OnValueChanged and InitAdUnitSettings run before
            // InitializeComponent and before CommonUtil.InitSettingsInfo.
            this.AdUnitId = id;
            Init();
        }

        [Description("展示Html全屏广告")]
        public void ShowFullScreenAd()
        {
            // Does nothing unless the current settings mark a full-screen HTML ad (AdPreload "1"
            // or Height 800).
            if (IsHtmlFullScreenAd()) {
                StartShowFullScreenAd();
            }
        }

		private void Init()
        {
            InitializeComponent();
            // Device info and network type are filled off the UI thread, so GetAdCallback checks
            // CommonUtil.isNetTypeInit before it trusts CommonUtil.NetType.
            StartBackgroundWorker();
            // Must exist before the first StartTimer, because every new Timer is built from this
            // delegate.
            TimerDelegate = new TimerCallback(TimerTick);
            // The refresh period is in seconds; StartTimer multiplies it by 1000.
            mRefreshTime = 30;
            // A non-null default lets IsHtmlFullScreenAd and AdFailureEvent read settings before
            // the first response arrives.
            mAdSettingsInfo = new AdSettingsInfo();
            CommonUtil.InitSettingsInfo();
            this.Loaded += SeldaDor_Loaded;
            this.Unloaded += SeldaDor_Unloaded;
        }

        private void StartBackgroundWorker() {
            BackgroundWorker readWorker = new BackgroundWorker();
            readWorker.DoWork += worker_DoWork;
            readWorker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            CommonUtil.InitDeviceInfo();
            CommonUtil.InitNetworkType();
            return;
        }

        /// <summary>
        /// 结束计时器
        /// </summary>
        private void SeldaDor_Unloaded(object sender, RoutedEventArgs e)
        {
            // Once this is true, GetAd(string) returns early, so no new request starts after
            // unload; the end-of-session stat is sent only if an open id was received.
            mIsUnLoaded = true;
            SendAppEndInfo();
            StopTimer();
        }

        /// <summary>
        /// 加载广告
        /// </summary>
        private void SeldaDor_Loaded(object sender, RoutedEventArgs e)
        {
            mIsUnLoaded = false;
            // Inside the designer, no requests are made.
            if (System.ComponentModel.DesignerProperties.IsInDesignTool) {
                return;
            }
			// Only the first load requests the session open id; every load, first or later,
			// requests a new ad.
			if (!_HasLoaded) {
				_HasLoaded = true;
				GetAd();
                GetStatAppOpenId();
                InitNavigatedOperation();
			} else {
				GetAd();
			}
        }

		private void InitNavigatedOperation() {
			PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
			object root = rootFrame.Content;
		}

        /// <summary>
        /// 设置AdUnitInfo的setting info,读取本地存储的setting info，作为默认值
        /// </summary>
        /// <param name="unitId">广告平台的唯一ID</param>
        private void InitAdUnitSettings(string unitId) {
            // Loads the stored settings for this unit, resets its daily counter on a new day, and
            // registers it in CommonUtil's dictionary.
            SettingsInfo info = StorageUtil.GetSettingInfo(unitId);
            CheckIsNewDay(info);
            CommonUtil.AddSettingsInfoToDic(unitId, info);
        }

        #region GetAd methos
        /// <summary>
		/// 获得广告
		/// </summary>
		internal void GetAd()
        {
            // A missing unit id is reported as a failure. AdFailureEvent then tries
            // GetAd(FailUrl), which returns at once while FailUrl is empty.
            if (string.IsNullOrEmpty(mAdUnitId)) {
                DescriptionEventArgs args = new DescriptionEventArgs(AdType.None, "失败, AdUnitId为空");
                AdFailureEvent(args);
                return;
            }
            // Later requests for a fallback ad go through GetAd(string) directly, using FailUrl.
            string adCallUrl = CommonUtil.FormAdCallUrl(mAdUnitId, CustomerKeys);
            GetAd(adCallUrl);
        }
		
		/// <summary>
        /// 重载获得广告方法，根据url请求广告
        /// </summary>
        internal void GetAd(string url)
        {
            // An empty URL ends the fallback chain. This happens after a no-ad response, where
            // FailUrl is cleared first.
            if (string.IsNullOrEmpty(url) || mIsUnLoaded) {
                return;
            }
            CommonUtil.CurrentAdUrl = url;
            try
            {
                UriBuilder uriBuilder = new UriBuilder(url);
                HttpWebRequest request = WebRequest.Create(uriBuilder.Uri) as HttpWebRequest;
                request.AllowAutoRedirect = true;
                // GetAdCallback runs on a thread-pool thread, not on the UI thread.
                request.BeginGetResponse(new AsyncCallback(GetAdCallback), request);
            }
            catch (Exception ex)
            {
                // A URL that cannot be requested, such as a malformed FailUrl, is handled like a
                // no-ad result: the timer asks the server again.
                mIsPreviousTypeNoAd = true;
                StartTimer();
            }
        }

        /// <summary>
        /// GetAd回调
        /// </summary>
        private void GetAdCallback(IAsyncResult result)
        {
            try {
                // Both flags are cleared for each response. The next failure is then handled
                // again, and TimerTick can tell whether this ad reported success.
                mIsFailureHandled = false;
                mIsAdSuccessHandled = false;
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                WebResponse response = request.EndGetResponse(result);
                // Only the latest response is kept open; the previous one is closed before it is
                // replaced.
                if (mResponse != null) { mResponse.Close(); }
                mResponse = response;
                // The ad description comes from the response headers, not from the body.
                mAdSettingsInfo = CommonUtil.GetAdSettingsInfo(response.Headers);
                SendStatInfo(mAdSettingsInfo);
                // An empty AdType or "-1" means no ad. FailUrl is cleared so AdFailureEvent does
                // not chain another request. The timer is armed, with the delay optionally changed
                // by G-RetryTime, and its tick requests again because mIsPreviousTypeNoAd is set.
                if (string.IsNullOrEmpty(mAdSettingsInfo.AdType) || "-1".Equals(mAdSettingsInfo.AdType)) {
                    mIsPreviousTypeNoAd = true;
                    DescriptionEventArgs args = new DescriptionEventArgs(AdType.None, "失败：请求广告完毕，没有广告");
                    mAdSettingsInfo.FailUrl = string.Empty;
                    AdFailureEvent(args);
                    SetTimerRefreshTime(response.Headers["G-RetryTime"]);
                    StartTimer();
                    return;
                }
                SetAd();
                // Only ad-network settings (type "1") are stored, and SetAdWhenServerDown reuses
                // them when a later request fails.
                if ("1".Equals(mAdSettingsInfo.AdType)) {
                    StorageUtil.UpdateAdSettings(mAdSettingsInfo, mAdUnitId);
                }
            }
            catch (Exception ex) {
                // A failed request while the network type is known and not None falls back to the
                // stored settings. Otherwise it is a failure: "no network" when the type is known
                // to be None, a parse error when it is not yet known.
                if (CommonUtil.isNetTypeInit && CommonUtil.NetType != NetworkInterfaceType.None) {
                    SetAdWhenServerDown();
                }else{
                    mIsPreviousTypeNoAd = true;
                    DescriptionEventArgs args = new DescriptionEventArgs(AdType.None, "失败：请求广告完毕，SDK解析出现异常");
                    mAdSettingsInfo.FailUrl = string.Empty;
                    if (CommonUtil.isNetTypeInit && CommonUtil.NetType == NetworkInterfaceType.None) {
                        args = new DescriptionEventArgs(AdType.None, "失败：无网络连接");
                    }
                    AdFailureEvent(args);
                    StartTimer();
                }
            }
        }

        /// <summary>
        /// 果合服务器不能获得广告时，根据历史存储信息设置广告
        /// </summary>
        private void SetAdWhenServerDown() {
            // Reuses the last ad-network settings saved for this unit by GetAdCallback.
            mAdSettingsInfo = StorageUtil.GetAdSettings(mAdUnitId);
            SetAd();
        }
		#endregion

		#region SetAd
        /// <summary>
		/// 设置广告
		/// </summary>
        private void SetAd() {
            // Type "1" is shown through an ad network adapter on the UI thread. Any other
            // non-empty type is treated as HTML.
            if (!string.IsNullOrEmpty(mAdSettingsInfo.AdType)){
                if ("1".Equals(mAdSettingsInfo.AdType)) {
                    Dispatcher.BeginInvoke(() => {
                        try {
                            ShowPlatFormAd(mAdSettingsInfo);
                        } catch {
                        }
                    });
                    }else {
                    // HTML banners are not shown with no network. No failure is raised here; the
                    // refresh timer below is still armed, and its tick counts the ad as failed.
                    NetworkInterfaceType access = NetworkInterface.NetworkInterfaceType;
                    if (access != NetworkInterfaceType.None) {
                        ShowHtmlAd();
                    }
                }
                
            }
            // Full-screen HTML ads do not arm the refresh timer; for every other ad the tick later
            // checks whether success was reported.
            try {
                if (!IsHtmlFullScreenAd()) {
                    SetRefreshTimer(mAdSettingsInfo);
                }
            } catch {
            }
        }

        private void ShowHtmlAd() {
            // A full-screen ad is not shown here. It is only marked as preloaded when its id
            // occurs in the stored preload info, and it is shown later by ShowFullScreenAd.
            if (IsHtmlFullScreenAd()) {
                string strInfo = StorageUtil.GetLocalPreloadAdInfoStr();
                // This is a substring test on the whole stored preload string.
                if (strInfo.Contains(mAdSettingsInfo.AdID)) {
                    IsContainsFullScreenAdid = true;
                }
            } else {
                Dispatcher.BeginInvoke(() => {
                    try {
                        ShowHtmlBannerAd();
                    } catch {
                    }
                });
            }
        }

        /// <summary>
        /// For example, AdPreload "1" with any height gives true, and AdPreload "0" with Height 800
        /// also gives true; 800 is the height StartShowFullScreenAd gives the browser.
        /// </summary>
        private bool IsHtmlFullScreenAd() {
            if (mAdSettingsInfo != null) {
                if ("1".Equals(mAdSettingsInfo.AdPreload)) {
                    return true;
                } else if (mAdSettingsInfo.Height == 800) {
                    return true;
                }
            }
            return false;
        }

        private void ShowHtmlBannerAd() {
           
            // HTML banners are added with an empty app id; the adapter takes what it needs from
            // mAdSettingsInfo.
            BaseAdapter adapter = new HtmlAdAdapter();
            AddAdapter(adapter, string.Empty, mAdUnitId);
        }

        private void StartShowFullScreenAd() {
            try {
                string id = mAdSettingsInfo.AdID;
                // Stored preload info, when present, supplies the HTML, so the ad can be shown
                // without loading it again.
                string preInfo = StorageUtil.GetPreloadAdInfo(id);
                string html = string.Empty;
                if (!string.IsNullOrEmpty(preInfo)) {
                    html = Preload.GetHtmlStrFromPreloadBody(preInfo);
                }
                HtmlAdAdapter fullScreenAdapter = new HtmlAdAdapter();
                // The adapter is set up before the dispatcher call, and the lambda captures it
                // together with preInfo and html.
                fullScreenAdapter.InitMembers(mAdSettingsInfo.AppId, mAdSettingsInfo.UnitId, this, mAdSettingsInfo);
                Dispatcher.BeginInvoke(() => {
                    WebBrowser browser = null;
                    // A view is built from the preloaded HTML when there is some. Otherwise the
                    // adapter's own browser view is made visible.
                    if (!string.IsNullOrEmpty(preInfo) && !string.IsNullOrEmpty(html)) {
                        browser = fullScreenAdapter.GetFullScreenAdView(html);
                    } else {
                        browser = fullScreenAdapter.GetAdView() as WebBrowser;
                        browser.Visibility = Visibility.Visible;
                    }
                    if (browser != null) {
                        // The browser is sized 480 by 800 and handed to the full-screen page
                        // through CommonUtil before navigating there.
                        browser.Width = 480;
                        browser.Height = 800;
                        CommonUtil.InAppFullScreenAdWebBrowser = browser;
                        OpenFullScreenAd();
                    }
                });
            } catch { }
        }

        /// <summary>
        /// 展示广告平台广告
        /// </summary>
        /// <param name="settingsInfo">nav字符串对应的Model</param>
        private void ShowPlatFormAd(AdSettingsInfo settingsInfo)
        {
            // With no Type or Keys, the method returns without a failure event. The refresh timer
            // armed in SetAd then ticks with no success recorded, and TimerTick reports the
            // failure.
            if (string.IsNullOrEmpty(settingsInfo.Type) || string.IsNullOrEmpty(settingsInfo.Keys)) {
                return;
            }
            // Only SmartAd and AirAd map to an adapter; any other type gives null and is reported
            // as a failure.
            BaseAdapter adapter = GetAdapter(settingsInfo.PlatformAdType);
            if (adapter == null) {
                DescriptionEventArgs args = new DescriptionEventArgs(settingsInfo.PlatformAdType, "失败：加载广告平台" + settingsInfo.PlatformAdType + "时出现异常");
                AdFailureEvent(args);
                return;
            }
            AddAdapter(adapter, settingsInfo.AppId, settingsInfo.UnitId);
        }

        /// <summary>
        /// 获得广告平台的adapter
        /// </summary>
        private BaseAdapter GetAdapter(AdType type)
        {
            BaseAdapter adapter = null;
            switch (type)
            {
                case AdType.SmartAd:
                    adapter = GetSmartAdAdapter();
					break;
                case AdType.AirAd:
                    // AirAd is served by the MsnAdapter.
                    adapter = GetMsnAdAdapter();
                    break;
            }
            return adapter;
        }

        /// <summary>
        /// 获得SmartAd的adapter
        /// </summary>
        private BaseAdapter GetSmartAdAdapter()
        {
            try
            {
                // Loading the network's SDK assembly by name throws when it is not present, and
                // that throw becomes the null returned below.
                Assembly.Load("SmartMad.Ads.WindowsPhone7");
                return new SmartMadAdapter();
            }
            catch
            {
            }
            return null;
        }

		/// <summary>
		/// 获得MsnAd的adapter
		/// </summary>
		private BaseAdapter GetMsnAdAdapter() {
			try {
				Assembly.Load("Com.MSN.Ads.WindowsPhone7");
				return new MsnAdapter();
			} catch {
                System.Console.WriteLine("添加 MSN 广告时出错，未引用 MSN 广告SDK");
			}
			return null;
		}

        /// <summary>
        /// 添加广告view
        /// </summary>
        private void AddAdapter(BaseAdapter adapter, string appId, string unitId)
        {
            if (adapter != null)
            {
                // InitMembers must come before GetAdView. mCurrentAdapter is set even when the
                // view turns out to be null, and AdSuccess and AdFailureC compare against it.
                adapter.InitMembers(appId, unitId, this, mAdSettingsInfo);
                UIElement uiElement = adapter.GetAdView();
                mCurrentAdapter = adapter;
                if (uiElement != null) {
                    // A new view is stacked on top of the one already showing. Older views stay
                    // until AdSuccess removes them, so the previous ad stays visible while the new
                    // one loads.
                    if (!X_AdsContainer.Children.Contains(uiElement)) {
                        adapter.SetManualRefreshAdVisible();
                        X_AdsContainer.Children.Add(uiElement);
                    }
                    try {
                        // A throw from NewAd is ignored here; TimerTick later sees that no success
                        // was reported.
                        adapter.NewAd();
                    } catch { }
                }else{
                    AdType type = adapter.AdSettings.PlatformAdType;
                    DescriptionEventArgs args = new DescriptionEventArgs(type, "失败：获取广告平台" + type + "的adview时出现异常， adview为null");
                    AdFailureEvent(args);
                }
            }
        }
		#endregion

		#region Event
        /// <summary>
        /// 广告成功事件
        /// </summary>
        internal void AdSuccess(BaseAdapter adapter) {
            // The same work runs either directly or through the dispatcher, so the container is
            // only touched on the UI thread.
            if (CommonUtil.IsInUIThread()){
                // Older views are removed, and the real size recorded, only when the reporting
                // adapter is the current one or has the same AdType.
                if (IsSameAdPlatForm(adapter)) {
                    RemovePreviousAdPlat(adapter);
                    ResetActualHeightWidth(X_AdsContainer, adapter.AdSettings);
                }
                AdSuccessEvent(adapter.AdSettings);
            }else {
                Dispatcher.BeginInvoke(() => {
                    if (IsSameAdPlatForm(adapter)) {
                        RemovePreviousAdPlat(adapter);
                        ResetActualHeightWidth(X_AdsContainer, adapter.AdSettings);
                    }
                    AdSuccessEvent(adapter.AdSettings);
                });
            }
        }

        private void RemovePreviousAdPlat(BaseAdapter adapter) {
            try {
                // With zero or one child there is nothing older to remove.
                if (X_AdsContainer.Children.Count <= 1) {
                    return;
                }
                // Every child except the adapter's view is removed. After RemoveAt the index steps
                // back so the shifted element is not skipped. For example, with children [A,B,C]
                // and view C: A goes at index 0, then B at index 0, and C is kept.
                for (int i = 0; i < X_AdsContainer.Children.Count; i++) {
                    if (!X_AdsContainer.Children[i].Equals(adapter.AdView)) {
                        X_AdsContainer.Children.RemoveAt(i);
                        i--;
                    }
                }
            } catch { }
        }

        private bool IsSameAdPlatForm(BaseAdapter adapter) {
            if (mCurrentAdapter != null && adapter != null) {
                try {
                    if (mCurrentAdapter.Equals(adapter)) {
                        return true;
                    }
                    // Two different adapter objects count as the same platform when their settings
                    // carry the same AdType.
                    if (mCurrentAdapter.AdSettings.AdType == adapter.AdSettings.AdType) {
                        return true;
                    }
                } catch { }
            }
            return false;
        }

        private void ResetActualHeightWidth(Grid container, AdSettingsInfo info) {
            try {
                int count = X_AdsContainer.Children.Count;
                if (count > 0) {
                    // The last child is the newest view. A size of zero, for example before
                    // layout, falls back to the platform's default size.
                    double height = (container.Children[count - 1] as FrameworkElement).ActualHeight;
                    double width = (container.Children[count - 1] as FrameworkElement).ActualWidth;
                    if (height > 0 && width > 0) {
                        info.Height = height;
                        info.Width = width;
                    } else {
                        CommonUtil.SetActuralHightWidthByPlayForm(info);
                    }
                }
            } catch { }
        }

        /// <summary>
        /// 处理广告成功事件
        /// </summary>
        private void AdSuccessEvent(AdSettingsInfo settingsInfo)
        {
            try {
                // Success clears the failure count, makes clicks countable, and sets the flag
                // TimerTick reads so that the next tick requests a new ad.
                FailureCount = 0;
                mIsClickValidate = true;
                mIsAdSuccessHandled = true;
                // Full-screen ads keep the current container and close-button style.
                if (!IsHtmlFullScreenAd()) {
                    ResetStyle(settingsInfo);
                }
                mImpressionCout++;
                // The impression is counted for the end-of-session stat and tracked through
                // ImpUrl.
                ServerOperationControler.SendTrackInfoToServer(settingsInfo.ImpUrl);
                if (GHAdSuccess != null) {
                    AdType type = settingsInfo.PlatformAdType;
                    DescriptionEventArgs args = new DescriptionEventArgs(type, type.ToString() + " 成功");
                    GHAdSuccess(this, args);
                }
            } catch { }
        }

        /// <summary>
        /// 广告点击事件
        /// </summary>
        internal void AdClickEvent(BaseAdapter adapter)
        {
            // Clicks from other threads are moved onto the root visual's dispatcher.
            if (CommonUtil.IsInUIThread()) {
                AdClickEventC(adapter);
            } else {
                Application.Current.RootVisual.Dispatcher.BeginInvoke(() => {
                    AdClickEventC(adapter);
                });
            }
        }

        internal void AdClickEventC(BaseAdapter adapter) {
            bool isSendClickEvent = false;
            // A click is counted only after a success while a view is shown, or for full-screen
            // HTML ads; otherwise it is ignored.
            if (mIsClickValidate && X_AdsContainer.Children.Count > 0) {
                isSendClickEvent = true;
            } else if (IsHtmlFullScreenAd()) {
                isSendClickEvent = true;
            }
            if (isSendClickEvent) {
                mClickCount++;
                ServerOperationControler.SendTrackInfoToServer(adapter.AdSettings.ClikUrl);
                if (GHAdClick != null) {
                    AdType type = GetAdType(adapter);
                    DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 点击");
                    GHAdClick(this, args);
                }
            }
        }

        /// <summary>
        /// 广告失败事件
        /// </summary>
        internal void AdFailure(BaseAdapter adapter)
        {
            if (CommonUtil.IsInUIThread()) {
                AdFailureC(adapter);
            }else {
                Dispatcher.BeginInvoke(() => {
                    AdFailureC(adapter);
                });
            }
        }

        private void AdFailureC(BaseAdapter adapter) {
            // When the current adapter fails and more than one view is stacked, the newest view is
            // removed and the earlier ad stays visible.
            if (mCurrentAdapter != null && mCurrentAdapter.Equals(adapter))
            {
                int count = X_AdsContainer.Children.Count;
                if (count > 1)
                {
                    X_AdsContainer.Children.RemoveAt(count - 1);
                }
            }
            AdType type = GetAdType(adapter);
            DescriptionEventArgs args = new DescriptionEventArgs(type, type.ToString() + " 失败");
            AdFailureEvent(args);
        }

        /// <summary>
        /// 处理广告失败事件
        /// </summary>
        internal void AdFailureEvent(DescriptionEventArgs args)
        {
            // Every failure adds to the count, but only the first one after each response is
            // handled, because GetAdCallback clears mIsFailureHandled. Later failures before the
            // next response only raise the count.
            FailureCount++;
            if (!mIsFailureHandled) {
                mIsFailureHandled = true;
                RemoveFaliedAdView();
                // On the tenth counted failure the control switches to no-ad mode, resets the
                // count, sets the refresh period to 60 seconds and waits for the timer. Before
                // that, it tries the fallback URL at once.
                if (FailureCount >= 10) {
                    mIsPreviousTypeNoAd = true;
                    FailureCount = 0;
                    // The 60-second period stays in effect until a later SetTimerRefreshTime
                    // accepts another value.
                    mRefreshTime = 60;
                    StartTimer();
                } else if (mAdSettingsInfo != null) {
                    GetAd(mAdSettingsInfo.FailUrl);
                }
                // The timer tick and the request callback run on pool threads, so the event is
                // raised on the UI thread, as the adapters' failures are.
                EventHandler<DescriptionEventArgs> handler = GHAdFailure;
                if (handler != null) {
                    if (CommonUtil.IsInUIThread()) {
                        handler(this, args);
                    } else {
                        Dispatcher.BeginInvoke(() => handler(this, args));
                    }
                }
            }
        }

        /// <summary>
        /// The newest view is removed on the UI thread, and at least one child is always left in
        /// place.
        /// </summary>
        private void RemoveFaliedAdView() {
            Dispatcher.BeginInvoke(() => {
                if (X_AdsContainer.Children.Count > 1) {
                    X_AdsContainer.Children.RemoveAt(X_AdsContainer.Children.Count - 1);
                }
            });
        }

        /// <summary>
        /// 全屏广告开启事件
        /// </summary>
        internal void AdFullscreenOpend(BaseAdapter adapter) {
            if (CommonUtil.IsInUIThread()) {
                AdFullscreenOpendC(adapter);
            } else {
                Application.Current.RootVisual.Dispatcher.BeginInvoke(() => {
                    AdFullscreenOpendC(adapter);
                });
            }
        }

        internal void AdFullscreenOpendC(BaseAdapter adapter) {
            // The refresh timer is stopped while the full-screen view is open; closing it calls
            // GetAd, which starts the cycle again.
            StopTimer();
            AdType type = GetAdType(adapter);
            AdFullscreenOpend(type);
        }

        internal void AdFullscreenOpend(AdType type) {
            DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 点击后全屏展开");
            if (GHAdFullscreenOpend != null) {
                GHAdFullscreenOpend(this, args);
            }
        }

        /// <summary>
        /// 全屏广告结束事件
        /// </summary>
        internal void AdFullscreenClosed(BaseAdapter adapter) {
            if (CommonUtil.IsInUIThread()) {
                AdType type = GetAdType(adapter);
                AdFullscreenClosed(type);
            }else {
                Application.Current.RootVisual.Dispatcher.BeginInvoke(() => {
                    AdType type = GetAdType(adapter);
                    AdFullscreenClosed(type);
                });
            }
        }

        internal void AdFullscreenClosed(AdType type) {
            // A new ad is requested as soon as the full-screen view closes, before the event is
            // raised.
            GetAd();
            DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 全屏关闭");
            if (GHAdFullscreenClosed != null) {
                GHAdFullscreenClosed(this, args);
            }
        }

        /// <summary>
        /// A missing adapter or missing settings give AdType.None instead of a throw.
        /// </summary>
        private AdType GetAdType(BaseAdapter adapter) {
            try {
                return adapter.AdSettings.PlatformAdType;
            } catch { }
            return AdType.None;
        }
		#endregion

		#region Stat AppOpen
		/// <summary>
		/// The response body becomes mSid, which SendAppEndInfo needs on unload; if this request
		/// fails, no end-of-session stat is sent.
		/// </summary>
		private void GetStatAppOpenId()
        {
            try
            {
                string url = CommonUtil.FormAdStatAppOpenUrl(mAdUnitId);
                UriBuilder uriBuilder = new UriBuilder(url);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
                request.BeginGetResponse(new AsyncCallback(HandleStatAppOpenResponse), request);
            }
            catch (Exception ex)
            {
            }
        }

        private void HandleStatAppOpenResponse(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            try
            {
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The whole response body is kept as the session id, as returned.
                        mSid = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void SendAppEndInfo()
        {
            if (!string.IsNullOrEmpty(mSid))
            {
                // The end-of-session stat carries the impression and click counts gathered since
                // the control was created.
                string appEndUrl = CommonUtil.FormAdStatAppEndUrl(mAdUnitId, mSid, mImpressionCout, mClickCount);
                ServerOperationControler.SendTrackInfoToServer(appEndUrl);
            }
        }
        #endregion

        #region Container style
        private void ResetStyle(AdSettingsInfo settingsInfo)
        {
            // The close-button style is applied first; then both LayoutRoot and the ad container
            // take the width and height from the settings.
            SetColseBtnStyle(settingsInfo.ClostBtnStyle);
            CommonUtil.SetContainerStyle(LayoutRoot, settingsInfo.Width, settingsInfo.Height);	
			CommonUtil.SetContainerStyle(X_AdsContainer, settingsInfo.Width, settingsInfo.Height);
        }

        /// <summary>
        /// 设置关闭按钮的样式
        /// </summary>
        private void SetColseBtnStyle(string style)
        {
            // "0" hides the close button, "1" and "2" show it with different margins, and any
            // other value leaves it as it is.
            switch (style)
            {
                case "0":
                    X_CloseBtnPop.IsOpen = false;
                    break;
                case "1":
                    X_CloseBtnPop.IsOpen = true;
                    X_CloseBtnPop.Margin = new Thickness(0, -12, 10, 0);
                    break;
                case "2":
                    X_CloseBtnPop.IsOpen = true;
                    X_CloseBtnPop.Margin = new Thickness(0, -22, 0, 0);
                    break;
                default:
                    break;
            }
        }
		#endregion
		
		#region Timer
        /// <summary>
        /// 关闭广告事件
        /// </summary>
        private void X_CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing removes every view and stops the refresh timer, so no new ad is requested
            // until something calls GetAd again, for example the next Loaded.
            X_AdsContainer.Children.Clear();
            X_CloseBtn.Visibility = Visibility.Collapsed;
            StopTimer();
            AdClosedEvent();
        }

        private void AdClosedEvent() {
            if (GHAdClosed != null) {
                // Subscribers receive null, not EventArgs.Empty.
                GHAdClosed(this, null);
            }
        }

        private void TimerTick(object sender)
        {	
            // The timer fires only once, so each tick stops it first. The branches below decide
            // whether to request a new ad or to report the current one as failed.
            StopTimer();
            // After a no-ad result, the next request is made and the flag is cleared. The flag is
            // cleared after GetAd starts, while the callback runs on another thread.
            if (mIsPreviousTypeNoAd) {
                GetAd();
                mIsPreviousTypeNoAd = false;
                return;
            }
            // A success reported since the last response means the ad was shown, so the tick
            // simply fetches the next one.
            if (mIsAdSuccessHandled) {
                GetAd();
                return;
            }
            AdType type = AdType.None;
            try {
                if (mCurrentAdapter != null) {
                    type = mCurrentAdapter.AdSettings.PlatformAdType;
                }
            } catch { }
            // No success within the refresh period counts as a failure of the current adapter and
            // goes through the normal failure handling.
            DescriptionEventArgs args = new DescriptionEventArgs(type, "失败：TimerTick ，本次展示没调用广告成功事件。广告平台为：" + type + "，重新请求广告。");
            AdFailureEvent(args);
        }

        private void SetRefreshTimer(AdSettingsInfo settingsInfo)
        {
            // An empty refresh_type is treated as "1". Only "0" turns refreshing off, and then
            // only by stopping a timer that is running.
            string refreshType = CommonUtil.GetStyleProperty(settingsInfo.Refresh, "refresh_type", 2, ',');
            if (string.IsNullOrEmpty(refreshType)) {
                refreshType = "1";
            }
            if ("0".Equals(refreshType))
            {
                if (mIsTimerOn)
                {
                    StopTimer();
                    return;
                }
            }
            else
            { 
                // The time value is passed through SetTimerRefreshTime, which keeps the current
                // period unless the new one is valid.
                string time = CommonUtil.GetStyleProperty(settingsInfo.Refresh, "time", 2, '}');
                SetTimerRefreshTime(time);
                StartTimer();
            }
        }

        /// <summary>
        /// 开启计时器
        /// </summary>
        private void StartTimer()
        {
            // Restarting disposes the old timer first. For example, a period of 30 gives a single
            // callback after 30000 ms, and -1 means it does not repeat.
            if (mIsTimerOn)
            {
                StopTimer();
            }
            mIsTimerOn = true;
            mReloadAdTimer = new System.Threading.Timer(TimerDelegate, null, mRefreshTime * 1000, -1);
        }


        /// <summary>
        /// 结束计时器
        /// </summary>
        internal void StopTimer()
        {
            // The flag is cleared even when no timer exists. Disposing stops any callback that has
            // not started yet.
            mIsTimerOn = false;
            if (mReloadAdTimer != null)
            {
                mReloadAdTimer.Dispose();
            }
        }

        /// <summary>
        /// 设置刷新时间
        /// </summary>
        private void SetTimerRefreshTime(string time)
        {
            if (!string.IsNullOrEmpty(time))
            {
                // TryParse sets newTime to 0 when parsing fails, so unreadable text is rejected.
                // For example, "45" is accepted, while "3" or "abc" keeps the current period.
                int newTime = mRefreshTime;
                int.TryParse(time, out newTime);
                if (newTime > 0 && newTime != mRefreshTime && newTime >= 5)
                {
                    mRefreshTime = newTime;
                }
            }
        }
		#endregion

        #region Ads Page Control
        //打开tui页面
        internal void OpenInAppExplorer(Uri uri)
        {
            // The URI is passed to the explorer page through CommonUtil, not through the
            // navigation query.
            CommonUtil.InAppUri = uri;
            Navigate("/MelteRa;component/ExplorerPage.xaml");
        }

        //打开插页
        internal void OpenFullScreenAd(){
            Navigate("/MelteRa;component/FullScreenAd.xaml");
        }

        private void Navigate(string url)
        {
            try 
            {
                // Navigation goes through the current page's NavigationService. Any throw, for
                // example when the root visual is not a frame, is ignored and nothing opens.
                PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                PhoneApplicationPage page = rootFrame.Content as PhoneApplicationPage;
                page.NavigationService.Navigate(new Uri(url, UriKind.Relative));
            }
            catch(Exception ex)
            {
            }
        }
        #endregion

        #region Pre Load
        [Description("开始预加载")]
        public void StartPreLoad() {
            // Preloading starts only once per control and uses the device id that the background
            // worker stored in CommonUtil.
            if (mPreload == null) {
                mPreload = new Preload(mAdUnitId, CommonUtil.mDeviceInfo.DeviceUniqueId);
                mPreload.Start();
            }
        }
        #endregion

        private void SendStatInfo(AdSettingsInfo info) {
            // Stats are sent at most once per control, on the first ad response.
            if (HasSendStatInfo) {
                return;
            }
            HasSendStatInfo = true;
            try {
                // The daily activity URL is sent on a new day, and the app activity URL only while
                // the first-use flag is set, which is then cleared.
                if (!string.IsNullOrEmpty(info.DayActivityUrl) && CommonUtil.IsNewDay(CommonUtil.GHSettingsInfo)) {
                    ServerOperationControler.SendTrackInfoToServer(info.DayActivityUrl);
                }
                if (!string.IsNullOrEmpty(info.AppActivityUrl) && CommonUtil.IsAppFirstUsed) {
                    ServerOperationControler.SendTrackInfoToServer(info.AppActivityUrl);
                    CommonUtil.IsAppFirstUsed = false;
                }
            }catch{}
        }

        private void CheckIsNewDay(SettingsInfo info) {
            try {
                if (CommonUtil.IsNewDay(info)) {
                    // On a new day, the per-day count of settings updates starts again from zero.
                    info.DayAdSettingsUpdateNumCount = 0;
                }
            } catch { }
        }

		#region Ads成员变量
        /// <summary>
        /// Kept so that each StartTimer can build a new Timer with the same callback.
        /// </summary>
        TimerCallback TimerDelegate;
		/// <summary>
		/// Set by the first SendStatInfo call.
		/// </summary>
		bool HasSendStatInfo = false;
        // Ad传入的settings
        private AdSettingsInfo mAdSettingsInfo;

        // 标志广告是否已经展示成功
        private bool mIsAdSuccessHandled = false;

        // 计时器开关
        private bool mIsTimerOn = false;
        
        // 标志请求广告的时间间隔，默认30秒
        private int mRefreshTime;        

        // 刷新广告的计时器
        private Timer mReloadAdTimer;

        // 标志广告是否展现失败，判断多次展现失败后重新请求广告
        private bool mIsFailureHandled = false;

        // 标志点击是否有效，在成功回调里设置为true
        private bool mIsClickValidate = false;

        // 标志页面是否被销毁
        private bool mIsUnLoaded = false;

        // GetAdCallback时判断，之前是否有“无广告”类型的广告
        private bool mIsPreviousTypeNoAd = false;

        // 当前展示的广告平台
        private BaseAdapter mCurrentAdapter = null;

		// 统计是否成功web请求
		private WebResponse mResponse = null;
 
        // 预加载广告所用
        private bool IsContainsFullScreenAdid = false;

        /// <summary>
        /// The session id returned by the app-open stat request; SendAppEndInfo sends the
        /// end-of-session stat only when it is set.
        /// </summary>
        private string mSid;
        /// <summary>
        /// Incremented only for clicks that AdClickEventC accepts.
        /// </summary>
        private int mClickCount = 0;
        /// <summary>
        /// Incremented on each handled success.
        /// </summary>
        private int mImpressionCout = 0;
        /// <summary>
        /// Copied from the AdUnitId dependency property by OnValueChanged.
        /// </summary>
        private string mAdUnitId;

        // 广告请求失败计数
        private int FailureCount = 0;
        #endregion
    }
}
