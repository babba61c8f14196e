/*
 * Unit checks of the rules the ad jobs depend on. Header name and value pairs are turned into an
 * AdSettingsInfo by CommonUtil.GetAdSettingsInfo, and the tests assert its platform type, network
 * keys, size and close-button style. They also check the ad call URL, the first-call-of-the-day
 * rule, and the storage round trip with its daily update cap. The assembly attribute turns off
 * parallel test runs for the whole test assembly. That keeps tests that share the console, the
 * default web proxy and isolated storage from overlapping.
 */
using System.Collections.Generic;
using System.Net;
using MelteRa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The rules the ad jobs rest on, through CommonUtil and StorageUtil as they stand.
    /// </summary>
    public class AdRulesTests
    {
        /// <summary>
        /// Reads the arguments two at a time as header name and value, so ("G-AdType", "1") sets
        /// one header. An odd count makes pairs[i + 1] throw IndexOutOfRangeException.
        /// </summary>
        private static AdSettingsInfo Headers(params string[] pairs)
        {
            WebHeaderCollection headers = new WebHeaderCollection();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                headers[pairs[i]] = pairs[i + 1];
            }
            return CommonUtil.GetAdSettingsInfo(headers);
        }

        [Fact]
        public void PlatformTypeComesFromAdTypeAndNetworkType()
        {
            // With G-AdType 1, the network type picks the platform: 94 gives SmartAd, 107 gives
            // AirAd and 5 gives None. With G-AdType 0 the result is Html even though no network
            // type is sent.
            Assert.Equal(AdType.SmartAd, Headers("G-AdType", "1", "G-NetworkType", "94").PlatformAdType);
            Assert.Equal(AdType.AirAd, Headers("G-AdType", "1", "G-NetworkType", "107").PlatformAdType);
            Assert.Equal(AdType.None, Headers("G-AdType", "1", "G-NetworkType", "5").PlatformAdType);
            Assert.Equal(AdType.Html, Headers("G-AdType", "0").PlatformAdType);
        }

        [Fact]
        public void NetworkKeysGiveAppIdUnitIdAndDebugFlag()
        {
            // The keys are split on "|;|" into app id, unit id and debug flag. With only one part,
            // the unit id stays null and the debug flag stays false.
            AdSettingsInfo info = Headers("G-AdType", "1", "G-NetworkKeys", "app1|;|unit1|;|true");
            Assert.Equal("app1", info.AppId);
            Assert.Equal("unit1", info.UnitId);
            Assert.True(info.IsDebugMode);

            info = Headers("G-AdType", "1", "G-NetworkKeys", "app2");
            Assert.Equal("app2", info.AppId);
            Assert.Null(info.UnitId);
            Assert.False(info.IsDebugMode);
        }

        [Fact]
        public void StyleGivesSizeAndCloseButtonWithDefaults()
        {
            // G-Style is a JSON object, and the check at the end of this group shows that the key
            // order does not matter. ClostBtnStyle keeps the cbtn number as text.
            AdSettingsInfo info = Headers("G-Style", "{\"width\":320,\"height\":50,\"cbtn\":2}");
            Assert.Equal(320, info.Width);
            Assert.Equal(50, info.Height);
            Assert.Equal("2", info.ClostBtnStyle);
            Assert.Equal("1", Headers("G-Style", "{\"cbtn\":1,\"height\":80,\"width\":320}").ClostBtnStyle);

            // With no G-Style header, the size falls back to 480 by 80 and the close-button style
            // falls back to "0".
            info = Headers("G-AdType", "0");
            Assert.Equal(480, info.Width);
            Assert.Equal(80, info.Height);
            Assert.Equal("0", info.ClostBtnStyle);

            // An unreadable width (abc) and an empty height give the same defaults instead of an
            // error.
            info = Headers("G-Style", "{\"width\":abc,\"height\":\"\"}");
            Assert.Equal(480, info.Width);
            Assert.Equal(80, info.Height);
            Assert.Equal("0", info.ClostBtnStyle);
        }

        [Fact]
        public void AdCallUrlNamesUnitAndKeys()
        {
            // The URL is the site address plus getad.php with the unit, client=3 and the SDK
            // version. The keys are joined with commas, so { "a", "b" } gives keys=a,b, and a null
            // list gives an empty keys value.
            string url = CommonUtil.FormAdCallUrl("U9", new List<string> { "a", "b" });
            Assert.StartsWith(ConstantStr.GH_WebSite_Url + "getad.php?unit_id=U9&client=3&ghver=" + ConstantStr.GH_SDK_Version, url);
            Assert.Contains("&keys=a,b&", url);
            Assert.Contains("&keys=&", CommonUtil.FormAdCallUrl("U9", null));
        }

        [Fact]
        public void IsNewDayOnlyOnTheFirstCallOfADay()
        {
            // On a fresh default SettingsInfo the first call gives true. The second call on the
            // same day and the same object gives false, so the first call must mark the day as
            // seen.
            SettingsInfo info = CommonUtil.GetDefaultSettingsInfo();
            Assert.True(CommonUtil.IsNewDay(info));
            Assert.False(CommonUtil.IsNewDay(info));
        }

        [Fact]
        public void BackupRingKeepsSettingsAndTakesTenUpdatesADay()
        {
            // A new Guid makes the unit name unique, so settings stored by earlier runs cannot
            // affect this test.
            string unit = "ring" + System.Guid.NewGuid().ToString("N");
            CommonUtil.AddSettingsInfoToDic(unit, StorageUtil.GetSettingInfo(unit));
            AdSettingsInfo stored = Headers("G-AdType", "1", "G-NetworkType", "94", "G-NetworkKeys", "app|;|pos", "G-ImpUrl", "http://imp/");
            StorageUtil.UpdateAdSettings(stored, unit);

            // Reading back shows that the stored settings keep the ad type, the platform type
            // derived from network type 94, both network keys and the impression URL.
            AdSettingsInfo read = StorageUtil.GetAdSettings(unit);
            Assert.Equal("1", read.AdType);
            Assert.Equal(AdType.SmartAd, read.PlatformAdType);
            Assert.Equal("app", read.AppId);
            Assert.Equal("pos", read.UnitId);
            Assert.Equal("http://imp/", read.ImpUrl);

            // One update above plus twelve here makes thirteen updates in a day. The day count is
            // expected to stop at 10, with Num back at 0 and BackUpMaxNum at 9.
            for (int i = 0; i < 12; i++)
            {
                StorageUtil.UpdateAdSettings(stored, unit);
            }
            SettingsInfo saved = StorageUtil.GetSettingInfo(unit);
            Assert.Equal(10, saved.DayAdSettingsUpdateNumCount);
            Assert.Equal(0, saved.Num);
            Assert.Equal(9, saved.BackUpMaxNum);
        }
    }
}
