/*
 * Shared constants: server base addresses, the preload endpoint built from the main address, the
 * SDK version that Preload sends as ghver, a settings key name, and separators, of which
 * GH_PreLoadSplit divides entries in a preload header reply.
 */
namespace MelteRa
{
    class ConstantStr
    {
        internal static readonly string GH_WebSite_Url = "http://ads.adserver.example/";
        internal static readonly string GH_Dev_WebSite_Url = "http://devads.adserver.example/";
        internal static readonly string GH_DevApi_WebSite_Url = "http://devapi.adserver.example/";
        internal static readonly string GH_PreLoad_Url = GH_WebSite_Url + "preload.php?";
        internal static readonly string GH_SDK_Version = "1.1.3";
        internal static readonly string GH_CommonSettings = "GH_CommonSettings";
        internal static readonly string GH_SplitStr = "|o;o|";
        internal static readonly string GH_NameTail = ":";
        internal static readonly string GH_PreLoadSplit = "},{";
    }
}
