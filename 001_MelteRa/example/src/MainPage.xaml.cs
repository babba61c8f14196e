/*
 * Logs the page's AdBanner events to the console, each by its event name and, except for
 * GHAdClosed, with the description its arguments carry. Page_Loaded starts the banner's preload,
 * and the full-screen button's click handler asks the banner for a full-screen ad.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace MelteRa.Example
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
            AdBanner.GHAdSuccess += (sender, e) => Print("GHAdSuccess", e);
            AdBanner.GHAdFailure += (sender, e) => Print("GHAdFailure", e);
            AdBanner.GHAdClick += (sender, e) => Print("GHAdClick", e);
            AdBanner.GHAdFullscreenOpend += (sender, e) => Print("GHAdFullscreenOpend", e);
            AdBanner.GHAdFullscreenClosed += (sender, e) => Print("GHAdFullscreenClosed", e);
            AdBanner.GHAdClosed += (sender, e) => Console.WriteLine("GHAdClosed");
        }

        /// <summary>
        /// Writes one line as the event name, a colon and the description, so a failure prints as
        /// GHAdFailure: followed by whatever text the banner supplied.
        /// </summary>
        private static void Print(string name, DescriptionEventArgs e)
        {
            Console.WriteLine(name + ": " + e.Description);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AdBanner.StartPreLoad();
        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            AdBanner.ShowFullScreenAd();
        }
    }
}
