/*
 * In-app browser page that loads the address left in CommonUtil.InAppUri when it is constructed.
 * While pages load, it shows an indeterminate progress indicator in the system tray, and toolbar
 * buttons drive browser history through script. Links recognised as marketplace links are
 * cancelled and handed to HtmlAdAdapter.GotoMarketPlace, and a flag then makes the page step back
 * once the user returns. Leaving the page clears CommonUtil.InAppUri.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using MelteRa.Adapters;

namespace MelteRa
{
    public partial class ExplorerPage : PhoneApplicationPage
    {
        private ProgressIndicator mProgressIndicator;
        /// <summary>
        /// Set when a marketplace link was opened; checked on the next arrival at this page.
        /// </summary>
        private bool mIsBackFromMarket;

        public ExplorerPage()
        {
            InitializeComponent();
            
            Navigate();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Coming back from the marketplace closes this page right away, returning to the page
            // that opened it.
            if (mIsBackFromMarket)
            {
                this.NavigationService.GoBack();
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Clearing here keeps a stale address from being loaded by the next ExplorerPage
            // constructed.
            ClearTempAdInfo();
            base.OnNavigatedFrom(e);
        }

        private void ClearTempAdInfo()
        {
            CommonUtil.InAppUri = null;
        }

        private void X_InAppExplorer_Navigating(object sender, NavigatingEventArgs e)
        {
            StartIndicator("加载中···");

            string url = e.Uri.AbsoluteUri;
            //跳转应用市场
            if (HtmlAdAdapter.IsGotoMarketPlace(url))
            {
                mIsBackFromMarket = true;
                HtmlAdAdapter.GotoMarketPlace(url);
                // Cancelling keeps the marketplace link from loading inside the embedded browser.
                e.Cancel = true;
            }
        }

        private void X_InAppExplorer_Navigated(object sender, NavigationEventArgs e)
        {
            StopIndicator();
        }

        private void X_InAppExplorer_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            StopIndicator();
        }

        private void ExplorerBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // A failing script call or a button with no Tag throws; either is swallowed and the
            // click does nothing.
            try
            {
                if (btn != null)
                {
                    switch (btn.Tag.ToString())
                    {
                        case "back":
                            // history.go(-1), (1) and (0) step back, step forward and reload the
                            // current page within the browser's own history.
                            X_InAppExplorer.InvokeScript("eval", "history.go(-1)");
                            break;
                        case "next":
                            X_InAppExplorer.InvokeScript("eval", "history.go(1)");
                            break;
                        case "refresh":
                            X_InAppExplorer.InvokeScript("eval", "history.go(0)");
                            break;
                        case "close":
                            this.NavigationService.GoBack();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Navigate()
        {
            // With no address set, the browser stays empty.
            if (CommonUtil.InAppUri != null)
            {
                this.X_InAppExplorer.Navigate(CommonUtil.InAppUri);
            }
        }

        private void NavigateToString(string htmlStr)
        {
            this.X_InAppExplorer.NavigateToString(htmlStr);
        }

        private void StartIndicator(string message)
        {
            // The indicator is created once, reused, and updated through the dispatcher queue on
            // the UI thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (mProgressIndicator == null)
                    {
                        mProgressIndicator = new ProgressIndicator();
                    }

                    SystemTray.ProgressIndicator = mProgressIndicator;
                    mProgressIndicator.Text = message;
                    mProgressIndicator.IsIndeterminate = true;
                    mProgressIndicator.IsVisible = true;

                }
                catch (Exception)
                {
                }
            });
        }

        private void StopIndicator()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Stopping before any start finds no indicator and does nothing.
                    if (mProgressIndicator != null)
                    {
                        mProgressIndicator.IsIndeterminate = false;
                        mProgressIndicator.IsVisible = false;
                    }
                }
                catch (Exception)
                {
                }

            });
        }
    }
}
