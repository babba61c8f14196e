/*
 * Property bag for device and application details such as maker, name, unique id, firmware and
 * hardware versions, memory figures, OS and app version; Preload reads AppVersion through
 * CommonUtil.mDeviceInfo.
 */
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;

namespace MelteRa
{
    class DeviceInfo
    {
        public string AnonymousUserId { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
        public string DeviceUniqueId { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public string DeviceHardwareVersion { get; set; }
        public long DeviceTotalMemory { get; set; }
        public long ApplicationCurrentMemoryUsage { get; set; }
        public long ApplicationPeakMemoryUsage { get; set; }
        public string OSVersion { get; set; }
        public string AppVersion { get; set; }        
    }
}
