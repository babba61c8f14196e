// Stand-ins for the phone's services and devices (Microsoft.Phone.Shell, Tasks, Info, Net.NetworkInformation,
// BackgroundAudio and IsolatedStorageSettings): each is plain and prints what it does on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Activated and Deactivated are never raised here, since this class has no method that
        /// raises them; on the phone they come when the app leaves for another app, such as a task,
        /// and when it comes back.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
        }
    }

    public class ProgressIndicator
    {
        public string Text { get; set; }
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public static class SystemTray
    {
        public static ProgressIndicator ProgressIndicator { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }

    /// <summary>
    /// Opens the store page of an app: printed, and the user comes back to the app.
    /// </summary>
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            // On the phone, Show opens the Store app and the app is deactivated until the user
            // returns; here the request is printed, no lifecycle event is raised and the frame is
            // told at once that the task is over.
            Console.WriteLine("MarketplaceDetailTask: " + ContentType + " " + ContentIdentifier);
            Tasks.ReturnToApp();
        }
    }

    /// <summary>
    /// Opens a page in the phone's browser: printed, and the user comes back to the app.
    /// </summary>
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("WebBrowserTask: " + Uri);
            Tasks.ReturnToApp();
        }
    }

    internal static class Tasks
    {
        internal static void ReturnToApp()
        {
            PhoneApplicationFrame frame = Application.Current != null ? Application.Current.RootVisual as PhoneApplicationFrame : null;
            if (frame != null)
            {
                frame.ReturnFromTask();
            }
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// This machine's values.
    /// </summary>
    public static class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            // Gives the operating system's platform name, not the maker's name that the phone
            // reports.
            get { return Environment.OSVersion.Platform.ToString(); }
        }

        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceFirmwareVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public static string DeviceHardwareVersion
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static long DeviceTotalMemory
        {
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return Environment.WorkingSet; }
        }

        public static long ApplicationPeakMemoryUsage
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().PeakWorkingSet64; }
        }
    }

    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// DeviceUniqueId: 20 bytes, stable on this machine.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "DeviceUniqueId")
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }
            string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return SHA1.HashData(Encoding.UTF8.GetBytes(machine));
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211
    }

    public static class NetworkInterface
    {
        /// <summary>
        /// The type of this machine's first working interface other than loopback, or None.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                System.Net.NetworkInformation.NetworkInterface up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                    && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
                if (up == null)
                {
                    return NetworkInterfaceType.None;
                }
                // Every working interface that isn't Wi-Fi reads as Ethernet, so cellular data is
                // never reported, whereas the phone can give a mobile broadband type.
                return up.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet;
            }
        }
    }
}

namespace Microsoft.Phone.BackgroundAudio
{
    public enum PlayState
    {
        Unknown,
        Stopped,
        Playing,
        Shutdown,
        Error
    }

    public class AudioTrack
    {
        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt)
        {
            // The artist, album and album art are dropped, unlike the phone's AudioTrack, which
            // keeps them as properties.
            Source = source;
            Title = title;
        }

        public Uri Source { get; private set; }
        public string Title { get; private set; }
    }

    /// <summary>
    /// Plays nothing aloud: prints what it plays. A relative track Uri is a file of the isolated
    /// store, as on the phone. PlayStateChanged comes on the UI thread.
    /// </summary>
    public sealed class BackgroundAudioPlayer
    {
        private static readonly BackgroundAudioPlayer mInstance = new BackgroundAudioPlayer();

        private BackgroundAudioPlayer()
        {
        }

        public static BackgroundAudioPlayer Instance
        {
            get { return mInstance; }
        }

        public AudioTrack Track { get; set; }
        public PlayState PlayerState { get; private set; }

        public event EventHandler PlayStateChanged;

        public void Play()
        {
            if (Track == null)
            {
                return;
            }
            string name = Track.Source.OriginalString;
            if (!Track.Source.IsAbsoluteUri)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(name))
                    {
                        Console.WriteLine("BackgroundAudioPlayer: " + name + " is not in isolated storage");
                        SetState(PlayState.Error);
                        return;
                    }
                }
            }
            Console.WriteLine("BackgroundAudioPlayer: playing " + name + " (" + Track.Title + ")");
            SetState(PlayState.Playing);
        }

        public void Stop()
        {
            if (PlayerState != PlayState.Stopped)
            {
                Console.WriteLine("BackgroundAudioPlayer: stopped");
                SetState(PlayState.Stopped);
            }
        }

        public void Close()
        {
            Console.WriteLine("BackgroundAudioPlayer: closed");
            SetState(PlayState.Shutdown);
        }

        private void SetState(PlayState state)
        {
            PlayerState = state;
            Dispatcher.UI.BeginInvoke(() =>
            {
                if (PlayStateChanged != null)
                {
                    PlayStateChanged(this, EventArgs.Empty);
                }
            });
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept in a file of the isolated store so that they survive a restart.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings mApplicationSettings;
        private readonly Dictionary<string, object> mValues;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            mValues = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (mApplicationSettings == null)
                {
                    mApplicationSettings = new IsolatedStorageSettings(Read());
                }
                return mApplicationSettings;
            }
        }

        public object this[string key]
        {
            get { return mValues[key]; }
            set
            {
                mValues[key] = value;
                // Each assignment writes the whole dictionary to the store at once, whereas the
                // phone's settings are kept in memory until Save is called or the app exits.
                Save();
            }
        }

        private void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(FileName))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, mValues);
            }
        }

        private static Dictionary<string, object> Read()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return new Dictionary<string, object>();
                }
                using (Stream stream = store.OpenFile(FileName, FileMode.Open))
                {
                    return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                }
            }
        }
    }
}
