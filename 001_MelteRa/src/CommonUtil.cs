/*
 * Holds shared static state and helpers for a Windows Phone ad component. It gathers device
 * details on first use and reads the network type once. It loads and caches settings per unit id,
 * and turns ad response headers into an AdSettingsInfo. GetAdSettingsInfo does the parsing: it
 * copies header values, pulls width, height and close-button style out of the loose G-Style text
 * through GetStyleProperty, maps the type codes to an AdType, and splits the key list. The URL
 * builders read mDeviceInfo, which fills itself on first read, and NetType, which keeps its
 * default until InitNetworkType runs. Failures throughout are swallowed and leave defaults or
 * nulls in place.
 */
using System;
using System.Collections.Generic;
using MelteRa.Classes;
using System.Net;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Threading;
namespace MelteRa
{
    internal class CommonUtil
    {
        /// <summary>
        /// Starts with SmartAd as its only entry. The list is static and mutable, so an entry added
        /// anywhere is seen by every reader.
        /// </summary>
        internal static List<AdType> BaseAdapterAdClickList = new List<AdType>()
        {
            AdType.SmartAd
        };
        /// <summary>
        /// Stays null until AddSettingsInfoToDic adds the first entry; GetSettingsFromDicByUnidId
        /// treats null as an empty cache.
        /// </summary>
        internal static Dictionary<String, SettingsInfo> UnitIdSettingDic;
        internal static SettingsInfo GHSettingsInfo;
        internal static bool IsAppFirstUsed = false;
        internal static Uri InAppUri = null;
        internal static Microsoft.Phone.Controls.WebBrowser InAppFullScreenAdWebBrowser;
        /// <summary>
        /// A single shared instance, because creating a new Random per call could seed several from
        /// the same clock value and repeat numbers.
        /// </summary>
        internal static Random RandomNum = new Random();
        internal static string CurrentAdUrl;
        private static DeviceInfo _DeviceInfo;
        /// <summary>
        /// Fills itself on first read through InitDeviceInfo. If that fill threw partway, the
        /// partly filled object is kept and never refilled, so fields read later, such as
        /// DeviceUniqueId, can be null.
        /// </summary>
        internal static DeviceInfo mDeviceInfo
        {
            get
            {
                if (_DeviceInfo == null)
                {
                    InitDeviceInfo();
                }
                return _DeviceInfo;
            }
        }
        /// <summary>
        /// Set once by InitNetworkType; until then NetType returns the enum's default value.
        /// </summary>
        internal static bool isNetTypeInit = false;
        private static NetworkInterfaceType _NetType;
        
        internal static NetworkInterfaceType NetType
        {
            get{
                return _NetType;
            }
        }
        #region 初始化手机型号、唯一性Id等信息
        internal static void InitDeviceInfo()
        {
            if (_DeviceInfo == null)
            {
                // Any exception keeps the fields assigned so far and is discarded. Because
                // _DeviceInfo is already set by then, the null check makes later calls do nothing.
                try
                {
                    _DeviceInfo = new DeviceInfo();
                    _DeviceInfo.Manufacturer = DeviceStatus.DeviceManufacturer;
                    _DeviceInfo.DeviceName = DeviceStatus.DeviceName;
                    _DeviceInfo.DeviceFirmwareVersion = DeviceStatus.DeviceFirmwareVersion;
                    _DeviceInfo.DeviceHardwareVersion = DeviceStatus.DeviceHardwareVersion;
                    _DeviceInfo.DeviceTotalMemory = DeviceStatus.DeviceTotalMemory;
                    _DeviceInfo.ApplicationCurrentMemoryUsage = DeviceStatus.ApplicationCurrentMemoryUsage;
                    _DeviceInfo.ApplicationPeakMemoryUsage = DeviceStatus.ApplicationPeakMemoryUsage;
                    _DeviceInfo.OSVersion = Environment.OSVersion.ToString();
                    
                    _DeviceInfo.AppVersion = AppInfo.GetAppInformation(AppInfo.Version);
                    // Read last: without its capability it throws, and the rest is filled by then.
                    byte[] b = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
                    _DeviceInfo.DeviceUniqueId = System.Convert.ToBase64String(b);
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion
        #region 初始化网络类型
        internal static void InitNetworkType()
        {
            // The type is read only on the first call, so a later change of connection is not
            // picked up.
            if (!isNetTypeInit)
            {
                _NetType = NetworkInterface.NetworkInterfaceType;
                isNetTypeInit = true;
            }
        }
        #endregion
        #region  初始化设置信息
        /// <summary>
        /// 初始化获取通用设置信息
        /// </summary>
        internal static void InitSettingsInfo()
        {
            try
            {
                // Loads only when nothing is cached. If storage yields null, the next call tries
                // again; any exception is discarded.
                if (GHSettingsInfo == null)
                {
                    GHSettingsInfo = StorageUtil.GetSettingInfo(ConstantStr.GH_CommonSettings);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 以天为单位判断是否是新的一天（不管是否是有效点击）
        /// </summary>
        internal static bool IsNewDay(SettingsInfo settingsInfo)
        {
            try
            {
                DateTime nowTime = DateTime.Now;
                DateTime lastTime = settingsInfo.LastDayActivity;

                // Compares calendar year, month and day in local time, so 23:59 and 00:01 the next
                // morning count as different days though only two minutes apart.
                if (lastTime.Year == nowTime.Year && lastTime.Month == nowTime.Month && lastTime.Day == nowTime.Day)
                {
                    return false;
                }
                // On a new day the stamp moves to now and is persisted, so a second call on the
                // same day returns false.
                settingsInfo.LastDayActivity = DateTime.Now;
                StorageUtil.UpdateGHSettings(settingsInfo, ConstantStr.GH_CommonSettings);
            }
            catch
            {
            }
            // Reached on a new day, and also when anything above throws, such as for a null
            // settingsInfo, so an error counts as a new day.
            return true;
        }

        internal static SettingsInfo GetDefaultSettingsInfo()
        {
            // LastDayActivity is a fixed past day, so the first IsNewDay on these settings returns
            // true and stamps the current time.
            return new SettingsInfo() { LastDayActivity = new DateTime(2012, 3, 29), Num = 0, BackUpMaxNum = 0 };
        }

        #endregion

        #region 关于控件外观设置

        /// <summary>
        /// 打开应用市场下载应用
        /// </summary>
        internal static void OpenMarket(string url)
        {
            new MarketplaceDetailTask() { ContentIdentifier = url }.Show();
        }
        /// <summary>
        /// 从广告返回头信息中获取广告配置信息
        /// </summary>
        internal static AdSettingsInfo GetAdSettingsInfo(WebHeaderCollection coll)
        {
            AdSettingsInfo settingsInfo = new AdSettingsInfo();
            settingsInfo.AdType = coll["G-AdType"];
            settingsInfo.Appear = coll["G-Appear"];
            settingsInfo.Style = coll["G-Style"];
            // Sets Width and Height from Style, falling back to 480 by 80, before the close-button
            // style is read.
            GetStyleHightAndWidth(settingsInfo);
            settingsInfo.ClostBtnStyle = "0";
            if (!String.IsNullOrEmpty(settingsInfo.Style))
            {
                // A missing cbtn entry gives null and falls back to "0". The value ends at the
                // brace when cbtn is the last entry, else at the comma after it.
                settingsInfo.ClostBtnStyle = (GetStyleProperty(settingsInfo.Style, "cbtn", 2, '}') ?? "0").Split(',')[0];
            }


            settingsInfo.Refresh = coll["G-Refresh"];
            settingsInfo.ImpUrl = coll["G-ImpUrl"];
            settingsInfo.ClikUrl = coll["G-ClkUrl"];
            settingsInfo.FailUrl = coll["G-FailUrl"];
            settingsInfo.Type = coll["G-NetworkType"];
            // Reads AdType and Type, so it must stay after both are copied from the headers.
            settingsInfo.PlatformAdType = GetPlatformType(settingsInfo);
            settingsInfo.Keys = coll["G-NetworkKeys"];
            // Reads Keys, so it must stay after the line above.
            SetKeysInfo(settingsInfo);
            settingsInfo.AdID = coll["G-AdID"];
            settingsInfo.AdUpdateTime = coll["G-AdUpdateTime"];
            settingsInfo.DayActivityUrl = coll["G-DayActivityUrl"];
            settingsInfo.AppActivityUrl = coll["G-AppActivityUrl"];
            
            // Unlike the other headers, a missing G-adPreload becomes an empty string rather than
            // null.
            settingsInfo.AdPreload = coll["G-adPreload"] ?? string.Empty;
            return settingsInfo;
        }
        /// <summary>
        /// Splits on the separator |;| and drops empty pieces. The first piece is AppId, the second
        /// UnitId, and the last is parsed as the debug flag: a|;|u7|;|true gives AppId a, UnitId u7
        /// and IsDebugMode true. With a single piece, that piece is both the AppId and the flag
        /// text, and a failed parse sets the flag to false.
        /// </summary>
        private static void SetKeysInfo(AdSettingsInfo settingsInfo)
        {
            if (string.IsNullOrEmpty(settingsInfo.Keys))
            {
                return;
            }
            string[] keys = settingsInfo.Keys.Split(new string[] { "|;|" }, StringSplitOptions.RemoveEmptyEntries);
            if (keys.Length > 0)
            {
                settingsInfo.AppId = keys[0];
                bool.TryParse(keys[keys.Length - 1], out settingsInfo.IsDebugMode);
            }
            if (keys.Length > 1)
            {
                settingsInfo.UnitId = keys[1];
            }
        }
        internal static void GetStyleHightAndWidth(AdSettingsInfo settingsInfo)
        {
            //默认配置
            settingsInfo.Width = 480;
            settingsInfo.Height = 80;
            if (settingsInfo == null || string.IsNullOrEmpty(settingsInfo.Style))
            {
                return;
            }

            string strStyle = settingsInfo.Style;//"{\"cbtn\":0,\"height\":80,bk:0,\"width\":320}";
            int tempValue = 0;
            //获取宽度所在字符串位置
            string strWidth = GetStyleProperty(strStyle, "width", 2, ',') ?? "480";
            if (string.IsNullOrEmpty(strWidth) || !int.TryParse(strWidth, out tempValue))
            {
                strWidth = GetStyleProperty(strStyle, "width", 2, '}') ?? "480";
            }
            //获取高度所在字符串位置
            string strHeight = GetStyleProperty(strStyle, "height", 2, '}') ?? "80";
            if (string.IsNullOrEmpty(strHeight) || !int.TryParse(strHeight, out tempValue))
            {
                strHeight = GetStyleProperty(strStyle, "height", 2, ',') ?? "480";
            }


            SetAdSettingsHightWidth(settingsInfo, strHeight, strWidth);
        }

        internal static void SetAdSettingsHightWidth(AdSettingsInfo settingsInfo, string height, string width)
        {
            // double.TryParse writes 0 when parsing fails, so text that is not a number, or zero,
            // falls back to 480 wide or 80 high.
            double.TryParse(width, out settingsInfo.Width);

            if (settingsInfo.Width == 0)
            {
                settingsInfo.Width = 480;
            }
            double.TryParse(height, out settingsInfo.Height);
            if (settingsInfo.Height == 0)
            {
                settingsInfo.Height = 80;
            }
        }

        /// <summary>
        /// 获取类似于{"cbtn":0,"width":320，}字符串属性的值
        /// </summary>
        internal static string GetStyleProperty(string str, string property, int length, char endChar)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            // Takes the first match anywhere in the text, so the name matches as a plain
            // substring, not as a whole key.
            int index = str.IndexOf(property);
            if (index == -1)
            {
                return null;
            }
            // Skips the name plus length characters. With length 2 in {"cbtn":0,"width":320}, the
            // start moves past width, its closing quote and the colon, and lands on the 3.
            index = index + property.Length + length;
            int indexEnd = index;
            // Scans for the first endChar. If none is found, the end stays at the start, so an
            // empty string is returned rather than null.
            for (int i = index; i < str.Length; i++)
            {
                if (str[i].Equals(endChar))
                {
                    indexEnd = i;
                    break;
                }
            }
            return str.Substring(index, indexEnd - index);
        }

        internal static void SetContainerStyle(FrameworkElement element, double width, double height)
        {
            // Writes only positive sizes that differ from the current ones, so zero or negative
            // values leave the element as it is.
            if (width > 0 && width != element.Width)
            {
                element.Width = width;
            }
            if (height > 0 && height != element.Height)
            {
                element.Height = height;
            }
        }

        internal static AdType GetPlatformType(AdSettingsInfo settingsInfo)
        {
            AdType type = AdType.None;
            try
            {
                // Only an ad type of exactly "1" consults the network type. Any other value,
                // including a missing header, gives Html. With "1", a network type outside the two
                // cases below leaves None.
                if ("1".Equals(settingsInfo.AdType))
                {
                    if (!string.IsNullOrEmpty(settingsInfo.Type))
                    {
                        switch (settingsInfo.Type)
                        {
                            case "94":
                                type = AdType.SmartAd;
                                break;
                            case "107":
                                type = AdType.AirAd;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    type = AdType.Html;
                }
            }
            catch
            {
            }
            return type;
        }

        internal static void SetActuralHightWidthByPlayForm(AdSettingsInfo info)
        {
            //判断横竖屏时，需要这个方法。
            try
            {
                int width = 0, height = 0;
                switch (info.PlatformAdType)
                {
                    case AdType.AirAd:
                        width = 480;
                        height = 80;
                        break;
                    case AdType.SmartAd:
                        width = 480;
                        height = 72;
                        break;
                    case AdType.Html:
                        width = 480;
                        height = 80;
                        break;
                }
                // Replaces the parsed size with a fixed size per platform. For AdType.None both
                // stay 0, so the sizes taken from the style are kept.
                if (width > 0 && height > 0)
                {
                    info.Width = width;
                    info.Height = height;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region stat广告链接
        /// <summary>
        /// 生成超级贴片广告调用url地址
        /// </summary>
        internal static string FormAdCallUrl(String unitId, List<String> keyList)
        {
            String url = string.Empty;
            string keys = string.Empty;
            if (keyList != null)
            {
                // Joins the keys with commas and removes the trailing comma, so ["a","b"] becomes
                // a,b. A null or empty list leaves keys empty.
                keyList.ForEach(item => keys += (item + ","));
                if (keys.Length > 0)
                {
                    keys = keys.Remove(keys.Length - 1);
                }
            }
            // The device id and name are URL encoded, since the base64 id can hold '+', '/' and '='.
            url = ConstantStr.GH_WebSite_Url
                + "getad.php?unit_id=" + unitId
                + "&client=3" + "&ghver="
                + ConstantStr.GH_SDK_Version
                + "&appver=" + mDeviceInfo.AppVersion
                + "&uuid=" + Uri.EscapeDataString(mDeviceInfo.DeviceUniqueId ?? string.Empty)
                + "&itype=" + CommonUtil.NetType
                + "&pmodel=" + Uri.EscapeDataString(mDeviceInfo.DeviceName ?? string.Empty)
                + "&os_version=" + mDeviceInfo.OSVersion
                + "&keys=" + keys
                + "&wprandomnum=" + RandomNum.Next(1, 1000)
                ;
            // wprandomnum takes a value from 1 through 999. itype carries NetType, which holds the
            // enum default unless InitNetworkType has run.
            return url;
        }
        internal static String FormAdStatAppOpenUrl(String unitId)
        {
            // The device id is escaped the same way as in FormAdCallUrl, and a missing id becomes
            // empty.
            String url = ConstantStr.GH_WebSite_Url
               + "userinfo.php?type=au_start"
               + "&client=3"
               + "&ghver=" + ConstantStr.GH_SDK_Version
               + "&unit_id=" + unitId
               + "&uuid=" + Uri.EscapeDataString(mDeviceInfo.DeviceUniqueId ?? string.Empty)
               ;
            return url;
        }

        internal static String FormAdStatAppEndUrl(
                    String unitId,
                    String sid,
                    int imps,
                    int clicks)
        {
            // The time zone display name and DateTime.Now.ToString() are appended as they stand,
            // so their format follows the device's culture and settings.
            String timeZone = TimeZoneInfo.Local.DisplayName;
            String localTime = DateTime.Now.ToString();
            String url = ConstantStr.GH_WebSite_Url
                + "userinfo.php?type=au_end"
                + "&client=3"
                + "&ghver=" + ConstantStr.GH_SDK_Version
                + "&unit_id=" + unitId
                + "&uuid=" + Uri.EscapeDataString(mDeviceInfo.DeviceUniqueId ?? string.Empty)
                + "&sid=" + sid
                + "&imps=" + imps
                + "&clicks=" + clicks
                + "&timezone=" + timeZone
                + "&time=" + localTime;
            return url;
        }
        #endregion

        #region 获取广告settings
        /// <summary>
        /// 根据广告位Id获取缓存中的广告信息
        /// </summary>
        internal static SettingsInfo GetSettingsFromDicByUnidId(string unitId)
        {
            try
            {
                // A null dictionary or an unknown id gives null. A null unitId makes ContainsKey
                // throw; the exception is caught and null is returned as well.
                if (UnitIdSettingDic != null && UnitIdSettingDic.ContainsKey(unitId))
                {
                    return UnitIdSettingDic[unitId];
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// 将广告信息添加到缓存中
        /// </summary>
        internal static void AddSettingsInfoToDic(string unitId, SettingsInfo info)
        {
            // Empty ids and null info are ignored. An existing entry for the id is replaced, so
            // the latest info wins.
            if (string.IsNullOrEmpty(unitId) || info == null)
            {
                return;
            }
            try
            {
                if (UnitIdSettingDic == null)
                {
                    UnitIdSettingDic = new Dictionary<string, SettingsInfo>();
                }
                if (UnitIdSettingDic.ContainsKey(unitId))
                {
                    UnitIdSettingDic[unitId] = info;
                }
                else
                {
                    UnitIdSettingDic.Add(unitId, info);
                }
            }
            catch
            {
            }
        }
        #endregion

        internal static Boolean IsInUIThread()
        {
            // Treats any thread that has a SynchronizationContext as the UI thread.
            return (SynchronizationContext.Current != null);
        }

        
    }
}
