/*
 * Settings page for choosing a playback duration of 1 to 10 hours and one of two sounds, saved
 * through MySetting. The constructor shows the stored values. Save writes the chosen ones, stops
 * any playback in progress and navigates to the main page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Mosquito
{
    public partial class Setting : PhoneApplicationPage
    {
        private static readonly List<MyDictionary> Dictionarys = new List<MyDictionary>
        {
            new MyDictionary{ Key = "1小时", Value = 1},
            new MyDictionary{ Key = "2小时", Value = 2},
            new MyDictionary{ Key = "3小时", Value = 3},
            new MyDictionary{ Key = "4小时", Value = 4},
            new MyDictionary{ Key = "5小时", Value = 5},
            new MyDictionary{ Key = "6小时", Value = 6},
            new MyDictionary{ Key = "7小时", Value = 7},
            new MyDictionary{ Key = "8小时", Value = 8},
            new MyDictionary{ Key = "9小时", Value = 9},
            new MyDictionary{ Key = "10小时", Value = 10},
        };
        public Setting()
        {
            InitializeComponent();
            lspDuration.DataContext = Dictionarys;
            // List positions start at 0 while Duration counts hours from 1, so a stored Duration
            // of 3 selects index 2, the 3-hour entry.
            lspDuration.SelectedIndex = MySetting.Duration - 1;
            // Any sound value other than the ultrasound file checks the outdoor option.
            if (MySetting.Sound == "ultrasound.wma")
            {
                this._ultraRadioBox.IsChecked = true;
                this._outdoorRadioBox.IsChecked = false;
            }
            else
            {
                this._ultraRadioBox.IsChecked = false;
                this._outdoorRadioBox.IsChecked = true;
            }


        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MyDictionary sel = lspDuration.SelectedItem as MyDictionary;
            // With nothing selected, the stored duration is left unchanged.
            if(null!=sel)
            {
                MySetting.Duration = sel.Value;
            }

            string sound = "";
            if (this._ultraRadioBox.IsChecked == true)
                sound = "ultrasound.wma";
            else
                sound = "outdoor.wma";
            if(MySetting.Sound!=sound)
            {
                MySetting.Sound = sound;
            }
            // Playback in progress is stopped rather than restarted, so the new duration and sound
            // take effect only when the user starts again from the main page.
            if (Microsoft.Phone.BackgroundAudio.PlayState.Playing == Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayerState)
            {
                MySetting.StopTimer();
            }

            this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));



        }
    }

    public class MyDictionary
    {
        public string Key { get; set; }
        public int Value { get; set; }
    }
}
