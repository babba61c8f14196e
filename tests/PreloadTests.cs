/*
 * These tests check ad preloading against a running ad server that logs its requests, and they
 * count those log lines to see what was fetched. The first test starts the example app, waits for
 * the preload list, the stored ad and the finished flag, then opens and clicks the full-screen ad.
 * The second test seeds local storage before each new Preload run and checks which ad bodies get
 * fetched. The third test checks how HTML is taken from a body string.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using MelteRa;
using PhoneHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job R8 and the rules Preload rests on.
    /// </summary>
    public class PreloadTests
    {
        [Fact]
        public void R8_PreloadedAdOpensFullScreen()
        {
            // The ad list file sits in the same folder as the AdServer executable.
            string ads = Path.Combine(Path.GetDirectoryName(AdServerProcess.Path("AdServer")), "fullscreen.json");
            using (AdServerProcess server = AdServerProcess.Start(ads))
            {
                Phone phone = Device.Start(AdServerProcess.Path("ExampleApp"));
                // Exactly one preload list request for the banner unit must reach the server.
                Device.Until(() => server.Count("preload head adunit=banner token=") == 1, "the preload list");
                Device.Until(() => StorageUtil.GetPreloadAdInfo("fs-001").Contains("Full-screen ad"), "the stored ad");
                bool finished = false;
                Device.Until(() =>
                {
                    // The banner's flag is read through the UI dispatcher, and the value comes
                    // back through the captured local finished.
                    Dispatcher.UI.Invoke(() => finished = Example.Banner().IsPreloadFinished);
                    return finished;
                }, "IsPreloadFinished");

                phone.Do("tap btnFullScreen");
                string page = phone.Show();
                Assert.StartsWith("FullScreenAd", page);
                Assert.Contains("WebBrowser 480x800 (string) <html><body><h1>Full-screen ad</h1>", page);

                // Tapping the link inside the WebBrowser should log the click and send one request
                // to the click URL.
                phone.Do("tap WebBrowser http://www.example.com/fullscreen");
                Assert.Contains("GHAdClick: Html 点击", Device.Output);
                Device.Until(() => server.Count("clk.php?unit_id=banner") == 1, "the click URL");
            }
        }

        [Fact]
        public void PreloadFetchesNewAndChangedAdsOnly()
        {
            AdServerProcess server = Example.UseServer();
            StorageUtil.UpdatePreloadAdInfoList(new List<PreloadAdInfo>
            {
                new PreloadAdInfo { Adid = "fs-001", Updatetime = "2026-12-01 08:00:00", AllStr = "{\"adid\":\"fs-001\",\"updatetime\":\"2026-12-01 08:00:00\"" }
            });
            // These are baselines because the shared server may already hold requests from other
            // tests.
            int first = server.Count("preload body adid=fs-001");
            int second = server.Count("preload body adid=fs-002");
            Preload preload = new Preload("fullscreen", "device");
            preload.Start();
            Device.Until(() => preload.IsPreloadFinished && StorageUtil.GetLocalPreloadAdInfoStr().Contains("fs-002"), "the new ad");
            // fs-002 is missing locally, so its body is fetched once, but fs-001's stored time
            // matches and it is not fetched.
            Assert.Equal(second + 1, server.Count("preload body adid=fs-002"));
            Assert.Equal(first, server.Count("preload body adid=fs-001"));

            // fs-001 is stored with an older time, 11-01, so the next run treats it as changed.
            StorageUtil.UpdatePreloadAdInfoList(new List<PreloadAdInfo>
            {
                new PreloadAdInfo { Adid = "fs-001", Updatetime = "2026-11-01 08:00:00", AllStr = "{\"adid\":\"fs-001\",\"updatetime\":\"2026-11-01 08:00:00\"" },
                new PreloadAdInfo { Adid = "fs-002", Updatetime = "2026-12-05 08:00:00", AllStr = "{\"adid\":\"fs-002\",\"updatetime\":\"2026-12-05 08:00:00\"" }
            });
            second = server.Count("preload body adid=fs-002");
            preload = new Preload("fullscreen", "device");
            preload.Start();
            // The 2026-12-01 time can only come back into storage from the refetched fs-001 body.
            Device.Until(() => preload.IsPreloadFinished && StorageUtil.GetLocalPreloadAdInfoStr().Contains("2026-12-01"), "the changed ad");
            Assert.Equal(first + 1, server.Count("preload body adid=fs-001"));
            Assert.Equal(second, server.Count("preload body adid=fs-002"));
            Assert.Contains("\"updatetime\":\"2026-12-01 08:00:00\"", StorageUtil.GetLocalPreloadAdInfoStr());
        }

        [Fact]
        public void HtmlIsTakenFromThePreloadBody()
        {
            // The escaped quotes inside the html field come back unescaped.
            Assert.Equal("<html><body><a href=\"x\">y</a></body></html>",
                Preload.GetHtmlStrFromPreloadBody("{\"adid\":\"a\",\"updatetime\":\"t\",\"html\":\"<html><body><a href=\\\"x\\\">y</a></body></html>\"}"));
            // A body with no html field gives an empty string.
            Assert.Equal(string.Empty, Preload.GetHtmlStrFromPreloadBody("{\"adid\":\"a\"}"));
        }
    }
}
