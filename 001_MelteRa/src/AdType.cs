using System.ComponentModel;
using System.Runtime.Serialization;

namespace MelteRa
{
    /// <summary>广告类型</summary>
    [DataContract, Description("广告类型")]
    public enum AdType
    {
        /// <summary>无广告</summary>
        [Description("无广告")] 
        [DataMember]
        None = 0,
        /// <summary>自主广告</summary>
        [Description("自主广告"), DataMember]
        Html = 1,
        /// <summary>亿动广告</summary>
        [Description("亿动广告"), DataMember]
        SmartAd = 2,
        /// <summary>AirAd广告</summary>
        [Description("AirAd广告"), DataMember]
        AirAd = 4,
    }
}
