/*
 * Sets up the phone frame that holds the app's pages, then hands it to RootVisual from a one-shot
 * Navigated handler that unsubscribes itself, so later navigations leave the root alone.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace MelteRa.Example
{
    public class App : Application
    {
        public App()
        {
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set once the first page has been navigated to.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
