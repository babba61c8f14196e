/*
 * End-to-end ad tests that run the example app in the phone host against the shared ad server
 * child process. Each test starts the example, which first waits for a visible banner ad. The test
 * then reloads the banner with another AdUnitId, taps elements through Phone.Do, and waits with
 * Device.Until on the app's printed events or the server's printed request lines. Counts are taken
 * before an action and compared after it, because the server's lines and the console output build
 * up over the whole run.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using MelteRa;
using PhoneHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs R1 to R7, R9 and R10, through SeldaDor as the example's page holds it.
    /// </summary>
    public class AdTests
    {
        /// <summary>
        /// Every read goes through UseServer, which sets the proxy back to the shared server. Any
        /// test that redirects the proxy is therefore undone the next time it reads Server.
        /// </summary>
        private static AdServerProcess Server
        {
            get { return Example.UseServer(); }
        }

        [Fact]
        public void R1_HtmlBannerShowsAndRefreshes()
        {
            Phone phone = Example.Start();
            // The banner counts as shown once the server has logged its impression request, so the
            // page is read only after that.
            Device.Until(() => Server.Count("imp.php?unit_id=banner") > 0, "the impression");
            string page = phone.Show();
            Assert.Contains("WebBrowser 480x80 http://ads.adserver.example/getad.php?unit_id=banner", page);
            Assert.Contains("Popup #X_CloseBtnPop open", page);
            // The request count is taken first, so only a getad request made later counts as the
            // refresh.
            int requests = Server.Count("getad unit_id=banner");
            Device.Until(() => Server.Count("getad unit_id=banner") > requests, "the refresh");
        }

        [Fact]
        public void R2_R10_PlatformAdsShowTheirViewsAndFullScreen()
        {
            Phone phone = Example.Start();
            Example.Reload("smartmad");
            Device.Until(() => Device.Output.Contains("GHAdSuccess: SmartAd 成功"), "the SmartMad ad");
            Assert.Contains("SmartMad AdView: app smartmad-app, position smartmad-position: ad received", Device.Output);
            Assert.Contains("AdView", phone.Show());
            // The settings are saved after the ad is shown, so the test waits for them instead of
            // asserting at once.
            Device.Until(() => StorageUtil.GetAdSettings("smartmad").AppId == "smartmad-app", "the stored settings");

            int requests = Server.Count("getad unit_id=smartmad");
            // Tapping the SmartMad view raises a click, then opens and closes the full screen
            // within the same tap. After it closes, a new getad request is expected.
            phone.Do("tap AdView");
            Assert.Contains("GHAdClick: SmartAd 点击", Device.Output);
            Assert.Contains("GHAdFullscreenOpend: SmartAd 点击后全屏展开", Device.Output);
            Assert.Contains("GHAdFullscreenClosed: SmartAd 全屏关闭", Device.Output);
            Device.Until(() => Server.Count("getad unit_id=smartmad") > requests, "a new ad after the full screen");

            Example.Reload("msn");
            Device.Until(() => Device.Output.Contains("GHAdSuccess: AirAd 成功"), "the MSN ad");
            Assert.Contains("MSN AdControl: app msn-app: ad received", Device.Output);
            Assert.Contains("AdControl", phone.Show());
        }

        [Fact]
        public void R3_FailuresAreReportedRetriedAndFailedOver()
        {
            Example.Start();
            bool offUiThread = false;
            // Banner() must be read on the UI thread, so the handler is attached there. The |=
            // keeps the flag true once any failure event has run on a thread not named "UI".
            Dispatcher.UI.Invoke(() => Example.Banner().GHAdFailure += (sender, e) => offUiThread |= Thread.CurrentThread.Name != "UI");
            Example.Reload("");
            Device.Until(() => Device.Output.Contains("GHAdFailure: 失败, AdUnitId为空"), "the empty unit's failure");

            Example.Reload("noad");
            Device.Until(() => Device.Output.Contains("GHAdFailure: 失败：请求广告完毕，没有广告"), "the no-ad failure");
            // At least two getad requests for noad show that a second request followed the first
            // failure.
            Device.Until(() => Server.Count("getad unit_id=noad") >= 2, "the retry after G-RetryTime");

            // The Html successes are counted before the failover unit loads, so the next one can
            // only come from the ad at G-FailUrl.
            int banners = Device.Count("GHAdSuccess: Html 成功");
            Example.Reload("failover");
            Device.Until(() => Device.Output.Contains("GHAdFailure: SmartAd 失败"), "the SmartMad failure");
            Device.Until(() => Device.Count("GHAdSuccess: Html 成功") > banners, "the ad of G-FailUrl");
            Assert.False(offUiThread, "GHAdFailure was raised off the UI thread");
        }

        [Fact]
        public void R4_ServerDownShowsTheStoredSettings()
        {
            Example.Start();
            Example.Reload("smartmad");
            Device.Until(() => Device.Count("GHAdSuccess: SmartAd 成功") == 1, "the SmartMad ad");
            // The settings are stored after the ad is shown, so the outage waits for them.
            Device.Until(() => StorageUtil.GetAdSettings("smartmad").AppId == "smartmad-app", "the stored settings");

            // The port is found free and then released, so the proxy ends up pointing at a port
            // where nothing listens and every ad request fails.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                Example.Reload("smartmad");
                // A second SmartAd success while the server cannot be reached can only come from
                // the settings stored earlier.
                Device.Until(() => Device.Count("GHAdSuccess: SmartAd 成功") == 2, "the stored SmartMad ad");
            }
            finally
            {
                // Sets the proxy back to the shared server even if the wait above times out.
                Example.UseServer();
            }
        }

        [Fact]
        public void R5_R6_LinksOfTheAdAreClicks()
        {
            Phone phone = Example.Start();
            int clicks = Server.Count("clk.php?unit_id=banner");
            // A store link with an appid opens the marketplace task and still counts as a click,
            // which the server logs as a clk.php request.
            phone.Do("tap WebBrowser http://www.windowsphone.com/s?appid=0f2b9c4e-7a1d-4e3b-8c5f-6d9a2e1b7c30");
            Assert.Contains("MarketplaceDetailTask: Applications 0f2b9c4e-7a1d-4e3b-8c5f-6d9a2e1b7c30", Device.Output);
            Assert.Contains("GHAdClick: Html 点击", Device.Output);
            Device.Until(() => Server.Count("clk.php?unit_id=banner") > clicks, "the click URL");

            // An ordinary link is also counted as a click, but it opens the in-app ExplorerPage
            // with the link's address instead.
            phone.Do("tap WebBrowser http://www.example.com/promo");
            Assert.Equal(2, Device.Count("GHAdClick: Html 点击"));
            Assert.StartsWith("ExplorerPage", phone.Show());
            Device.Until(() => phone.Show().Contains("WebBrowser #X_InAppExplorer http://www.example.com/promo"), "the link's page");

            // The explorer's Button runs history.go(-1) in the browser, and the 关闭 button returns
            // to MainPage.
            phone.Do("tap Button");
            Assert.Contains("WebBrowser: script eval(history.go(-1))", Device.Output);
            phone.Do("tap 关闭");
            Assert.StartsWith("MainPage", phone.Show());
        }

        [Fact]
        public void R7_CloseButtonClearsTheAds()
        {
            Phone phone = Example.Start();
            phone.Do("tap X_CloseBtn");
            Assert.Contains("GHAdClosed", Device.Output);
            Assert.DoesNotContain("WebBrowser", phone.Show());
            int requests = Server.Count("getad unit_id=banner");
            // Six seconds pass without a new getad request, which shows that closing stopped the
            // refresh.
            Thread.Sleep(6000);
            Assert.Equal(requests, Server.Count("getad unit_id=banner"));
        }

        [Fact]
        public void R9_SessionIsCountedFromStartToUnload()
        {
            Phone phone = Example.Start();
            phone.Do("tap WebBrowser http://www.example.com/promo");
            // The test waits until the au_end line reports the one click. The session id is the
            // text after "sid=" in the au_start line. The pattern then requires the same sid on
            // au_end, an impression count from 1 to 9 and clicks=1.
            Device.Until(() => Server.Line("au_end unit_id=banner") != null && Server.Line("au_end unit_id=banner").Contains("clicks=1"), "au_end");
            string sid = Server.Line("au_start unit_id=banner").Split("sid=")[1];
            Assert.Matches("au_end unit_id=banner sid=" + sid + " imps=[1-9] clicks=1", Server.Line("au_end unit_id=banner"));
        }
    }
}
