/*
 * Main page that starts and stops the background audio and keeps its switch label in step with the
 * player. Taps only ask MySetting to start or stop playback. The label text is changed only by the
 * PlayStateChanged handler, so it follows the player's actual state rather than the tap.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.BackgroundAudio;
namespace Mosquito
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // The player is a shared singleton, so this handler also sees state changes from other
            // sources, including the timer tick stopping playback.
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayStateChanged += new EventHandler(Instance_PlayStateChanged);
            

        }

        

        void Instance_PlayStateChanged(object sender, EventArgs e)
        {
            Microsoft.Phone.BackgroundAudio.PlayState ps = BackgroundAudioPlayer.Instance.PlayerState;
            switch (ps)
            {
                case Microsoft.Phone.BackgroundAudio.PlayState.Playing:
                    txbSwitch.Text = "关闭";
                    break;
                // Every state other than Playing, such as paused, stopped or buffering, shows the
                // start label.
                default:
                    txbSwitch.Text = "开启";
                    break;
            }
        }


        private void txbSwitch_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Microsoft.Phone.BackgroundAudio.PlayState ps = BackgroundAudioPlayer.Instance.PlayerState;
            if (Microsoft.Phone.BackgroundAudio.PlayState.Playing != ps)
            {
                MySetting.DoTimer();
            }
            else
            {
                // Stopping asks for confirmation first; Cancel leaves both playback and the timer
                // running.
                if (MessageBox.Show("正在驱蚊,确定需要关闭吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    MySetting.StopTimer();
                }
                
            }
        }

        private void txbSetting_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Setting.xaml", UriKind.Relative));
        }

        private void txbApps_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Apps.xaml", UriKind.Relative)); 
        }
    }
}
