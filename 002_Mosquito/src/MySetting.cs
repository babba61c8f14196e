/*
 * Stores the user's duration and sound choices in isolated storage settings and drives playback.
 * DoTimer loads the chosen sound into the background audio player, plays it and restarts one
 * shared timer, and a tick of that timer stops the audio. Both pages read and write these static
 * members.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Threading;

namespace Mosquito
{
    public class MySetting
    {
        public static int Duration
        {
            get
            {
                // Any failure reading the stored value, such as a missing key on first run, falls
                // back to 5 hours.
                try
                {
                    return (int)IsolatedStorageSettings.ApplicationSettings["Duration"];
                }
                catch
                {
                    return 5;
                }
                
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["Duration"] = value;
            }
        }
        public static string Sound
        {
            get
            {
                try
                {
                    return (string)IsolatedStorageSettings.ApplicationSettings["sound"];
                }
                catch
                {
                    return "outdoor.wma";
                }
                
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["sound"] = value;
            }
        }
        private static DispatcherTimer timer;
        public static DispatcherTimer Timer
        {
            // The timer is created once with its Tick handler, but its interval is rebuilt from
            // Duration on every access. A newly saved Duration therefore applies at the next
            // access, such as in DoTimer; a Duration of 3 gives a 3:00:00 interval.
            get 
            {
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Tick += new EventHandler(timer_Tick);
                }
                timer.Interval = new TimeSpan(Duration,0,0);
                return timer; 
            }
           
        } 
        public static void DoTimer()
        {
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Stop();
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track = new Microsoft.Phone.BackgroundAudio.AudioTrack(
                new Uri(Sound, UriKind.Relative), "驱蚊利器音频", "", "", null);
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Play();
            // Stop then Start restarts the countdown from the full interval, even if the timer was
            // already running.
            Timer.Stop();
            Timer.Start();
            
        }
        public static void StopTimer()
        {
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Stop();
            Timer.Stop();
        }
        static void timer_Tick(object sender, EventArgs e)
        {
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Stop();
        }

    }
}
