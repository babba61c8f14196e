/*
 * Plain field holder for one ad slot's settings: display size and style strings, tracking URLs,
 * the platform type, application and unit ids, a debug flag and preload data.
 * BaseAdapter.InitMembers reads IsDebugMode, and click handling checks PlatformAdType.
 */
using System;

namespace MelteRa
{
    class AdSettingsInfo
    {
        public string AdType;
        public string Appear;
        public string Refresh;
        public string Style;
        public double Height;
        public double Width;
        public string ClostBtnStyle;
        public string ImpUrl;
        public string ClikUrl;
        public string FailUrl;
        public string Type;
        public AdType PlatformAdType;
        public string Keys;
        public string AppId;
        public string UnitId;
        public bool IsDebugMode;
        public string AdID;
        public string AdUpdateTime;
        public string DayActivityUrl;
        public string AppActivityUrl;
        public string AdPreload;
    }
}
