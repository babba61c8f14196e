using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls.Primitives;
using System.IO;
using System.IO.IsolatedStorage;

namespace Mosquito
{
    public partial class App : Application
    {

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Runs before anything else so the sound files are already in isolated storage when a
            // track is built from a relative Uri. The background audio player resolves relative
            // Uris against isolated storage, not the .xap.
            CopyToIsolatedStorage();

            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                // While debugging, this shuts down the background audio agent left over from an
                // earlier session, so each debug run starts with no track playing.
                Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Navigation failures are only surfaced under a debugger. Without one the failure
            // passes silently.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The exception is not marked handled here, so outside the debugger it still ends the
            // app.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The guard keeps a second call from creating another frame and attaching duplicate
            // handlers.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation completes, so the splash screen
            // stays up until a page can draw.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion



        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        #region 移动文件



        //写入文件操作
        void CopyToIsolatedStorage()
        {
            //获得IsolatedStorageFile.GetUserStoreForApplication()实例
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {

                //1.isolateStorage实例中检测是否存在相应的文件      
                string[] fileNames = new string[] { "outdoor.wma", "ultrasound.wma" };
                // Each name must match a resource in the .xap and the values MySetting.Sound can
                // take. A name with no matching resource makes GetResourceStream fail here, during
                // construction.
                foreach (var a in fileNames)
                {
                    // Files are copied only once. An existing file is never overwritten, so a
                    // changed resource in a later package will not replace the stored copy.
                    if (!storage.FileExists(a))
                    {
                        //如果文件不在指向的目录或文件不存在,则创建文件-  a:档案名称
                        //使用 GetResourceStream 方法将应用程序（.xap 文件）内的文件内容作为流来访问
                        StreamResourceInfo fstream = Application.GetResourceStream(new Uri(a, UriKind.Relative));
                        //创建文件
                        using (fstream.Stream)
                        using (IsolatedStorageFileStream newFile = storage.CreateFile(a))
                        {
                            //2.把文件数据流写入到刚创建好的文件 
                            int chunkSize = 4096;
                            // The buffer is reused for every chunk. Only the first byteCount bytes
                            // of each read are valid.
                            byte[] bytes = new byte[chunkSize];
                            int byteCount;

                            // Read returns 0 only at end of stream, which ends the copy. A short
                            // read still writes exactly what was read.
                            while ((byteCount = fstream.Stream.Read(bytes, 0, chunkSize)) > 0)
                            {
                                newFile.Write(bytes, 0, byteCount);
                            }

                        }
                    }
                }


            }
        }
        #endregion
    }

}
