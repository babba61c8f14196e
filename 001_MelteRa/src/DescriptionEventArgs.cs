/*
 * Event arguments carrying an ad type and a text description, both set once by the internal
 * constructor and exposed read-only; the Description attributes only label the class and its
 * properties.
 */
using System;
using System.ComponentModel;

namespace MelteRa
{
    [Description("事件状态和描述")]
    public class DescriptionEventArgs : EventArgs
    {
        private AdType _AdType;
        private string _Description;


        internal DescriptionEventArgs(AdType type, string description)
        {
            _AdType = type;
            _Description = description;
        }

        [Description("广告类型")]
        public AdType AdType
        {
            get { return _AdType; }
        }
        [Description("描述")]
        public string Description
        {
            get { return _Description; }
        }
    }
}
