using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Mosquito;
using PhoneHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs M1 to M6, through Mosquito's App and pages as the phone host starts them.
    /// </summary>
    public class MosquitoTests
    {
        /// <summary>
        /// The phone host starts the app from the file of the assembly that contains App.
        /// </summary>
        private static readonly string AppPath = typeof(App).Assembly.Location;

        /// <summary>
        /// Tapping the switch starts playback. The test waits for the label to read 关闭 instead of
        /// checking it right after the tap.
        /// </summary>
        private static Phone StartPlaying()
        {
            Phone phone = Device.Start(AppPath);
            phone.Do("tap txbSwitch");
            Device.Until(() => phone.Show().Contains("\"关闭\""), "the switch to read 关闭");
            return phone;
        }

        [Fact]
        public void M1_StartCopiesSoundsOnceAndShowsMainPage()
        {
            // Removing the isolated store makes the next start copy both sound files again.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
            Phone phone = Device.Start(AppPath);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists("outdoor.wma"));
                Assert.True(store.FileExists("ultrasound.wma"));
                // outdoor.wma is overwritten with a marker. The second start must leave it as it
                // is, which the read at the end of the test checks.
                using (StreamWriter writer = new StreamWriter(store.CreateFile("outdoor.wma")))
                {
                    writer.Write("kept");
                }
            }
            Assert.IsType<PhoneApplicationFrame>(Application.Current.RootVisual);
            Assert.StartsWith("MainPage", phone.Show());
            Assert.Contains("TextBlock #txbSwitch \"开启\"", phone.Show());

            Device.Start(AppPath);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile("outdoor.wma", FileMode.Open)))
            {
                Assert.Equal("kept", reader.ReadToEnd());
            }
        }

        [Fact]
        public void M2_M3_SwitchPlaysTheSoundAndStopsOnlyWhenConfirmed()
        {
            MySetting.Sound = "outdoor.wma";
            Phone phone = StartPlaying();
            Assert.Equal(PlayState.Playing, BackgroundAudioPlayer.Instance.PlayerState);
            Assert.Equal("outdoor.wma", BackgroundAudioPlayer.Instance.Track.Source.OriginalString);

            Device.Answer("cancel\n");
            phone.Do("tap txbSwitch");
            Assert.Contains("正在驱蚊,确定需要关闭吗？", Device.Output);
            Assert.Equal(PlayState.Playing, BackgroundAudioPlayer.Instance.PlayerState);

            Device.Answer("ok\n");
            phone.Do("tap txbSwitch");
            Assert.Equal(PlayState.Stopped, BackgroundAudioPlayer.Instance.PlayerState);
            Assert.Contains("TextBlock #txbSwitch \"开启\"", phone.Show());
        }

        [Fact]
        public void M4_TimeUpStopsTheSound()
        {
            // A duration of 0 lets the timer stop playback almost at once. The finally block
            // restores 5 and stops the timer so later tests start clean.
            MySetting.Duration = 0;
            try
            {
                Device.Start(AppPath).Do("tap txbSwitch");
                Assert.Contains("BackgroundAudioPlayer: playing", Device.Output);
                Device.Until(() => BackgroundAudioPlayer.Instance.PlayerState == PlayState.Stopped, "the timer to stop the sound");
            }
            finally
            {
                MySetting.Duration = 5;
                MySetting.StopTimer();
            }
        }

        [Fact]
        public void M5_SettingsAreShownSavedAndReadBack()
        {
            MySetting.Duration = 5;
            MySetting.Sound = "outdoor.wma";
            Phone phone = StartPlaying();
            phone.Do("tap txbSetting");
            string page = phone.Show();
            Assert.Contains("*5小时", page);
            Assert.Contains("_outdoorRadioBox \"户外\" checked", page);

            // The duration list item at index 2 is expected to give Duration 3. Saving also stops
            // playback and returns to MainPage.
            phone.Do("select lspDuration 2");
            phone.Do("tap _ultraRadioBox");
            phone.Do("tap btnSave");
            Assert.Equal(3, MySetting.Duration);
            Assert.Equal("ultrasound.wma", MySetting.Sound);
            Assert.Equal(PlayState.Stopped, BackgroundAudioPlayer.Instance.PlayerState);
            Assert.StartsWith("MainPage", phone.Show());

            // Opening the settings again shows that the saved duration and sound are read back
            // into the page.
            phone.Do("tap txbSetting");
            page = phone.Show();
            Assert.Contains("*3小时", page);
            Assert.Contains("_ultraRadioBox \"超声波\" checked", page);
        }

        [Fact]
        public void M6_AnAppOpensItsStorePage()
        {
            Phone phone = Device.Start(AppPath);
            phone.Do("tap txbApps");
            Assert.Contains("ListBox #MainListBox [今夜酒店特价, 爱方格应用, 贴纸天气, 板报]", phone.Show());
            // Selecting the list item at index 1 opens its store page through the marketplace
            // task, and the list stays on the page.
            phone.Do("select MainListBox 1");
            Assert.Contains("MarketplaceDetailTask: Applications 6198ffb5-5715-4db8-a2a8-0e67665581cf", Device.Output);
            Assert.Contains("[今夜酒店特价, 爱方格应用, 贴纸天气, 板报]", phone.Show());
        }
    }
}
