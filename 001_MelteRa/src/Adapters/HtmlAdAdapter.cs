/*
 * Shows ads inside a script-enabled phone WebBrowser and turns its events into adapter callbacks.
 * GetAdView, GetFullScreenAdView and DisplayAd all go through GetBrowser, which creates a new
 * browser, stores it as the current one, wires the handlers and sets mIsGetAdFromServer. While
 * that flag is set, navigations are allowed so the ad page can load. A ScriptNotify from the page
 * makes the browser visible, clears the flag and reports success. After that, any navigation
 * counts as a click: it is cancelled and its target is sent to the store detail page, the in-app
 * explorer or the system browser. Navigation failures report AdFailure.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls;

using MelteRa.Classes;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;

using Microsoft.Phone.Tasks;

namespace MelteRa.Adapters
{
    class HtmlAdAdapter : BaseAdapter
    {
        /// <summary>
        /// True while an ad page is loading; GetBrowser sets it and ScriptNotify clears it, and the
        /// Navigating handler uses it to tell page loading from user clicks.
        /// </summary>
        bool mIsGetAdFromServer = false;
        Microsoft.Phone.Controls.WebBrowser mWebBrowser;
        System.Windows.Input.MouseButtonEventArgs mClickE;

        /// <summary>
        /// The browser stays hidden until the page raises ScriptNotify; CommonUtil.CurrentAdUrl
        /// must be an absolute URI or the Uri constructor throws.
        /// </summary>
        internal override UIElement GetAdView()
        {
            WebBrowser adWB = GetBrowser();
            adWB.Visibility = System.Windows.Visibility.Collapsed;
            adWB.Navigate(new Uri(CommonUtil.CurrentAdUrl, UriKind.Absolute));
            return adWB;
           
        }

        /// <summary>
        /// Loads the given HTML directly; unlike GetAdView, the browser is not collapsed, and a
        /// failing NavigateToString is swallowed while the browser is still returned.
        /// </summary>
        internal WebBrowser GetFullScreenAdView(string html)
        {
            WebBrowser adWB = GetBrowser();

            try
            {
               adWB.NavigateToString(html);
            }
            catch { }

            
            return adWB;
        }


        /// <summary>
        /// Each call creates a new browser and replaces AdView and mWebBrowser, so only the latest
        /// browser is tracked, while earlier browsers keep their handlers.
        /// </summary>
        WebBrowser GetBrowser()
        {
            // Set before any navigation, so the ad's own page load is not treated as a click.
            mIsGetAdFromServer = true;

            WebBrowser adWB = new WebBrowser();
            AdView = adWB;
            mWebBrowser = adWB;
            adWB.IsScriptEnabled = true;

            adWB.Navigating += new EventHandler<NavigatingEventArgs>(X_WebBrowser_Navigating);
            adWB.NavigationFailed += new NavigationFailedEventHandler(X_WebBrowser_NavigationFailed);
            adWB.ScriptNotify += new EventHandler<NotifyEventArgs>(X_WebBrowser_ScriptNotify);

            adWB.MouseLeftButtonDown += new MouseButtonEventHandler(adView_MouseLeftButtonDown);

            CommonUtil.SetContainerStyle(adWB, AdSettings.Width, AdSettings.Height);


            return adWB;
        }

        void adView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mClickE = e;
        }

        /// <summary>
        /// GetAdView creates a browser, starts loading CommonUtil.CurrentAdUrl and sets
        /// mWebBrowser; that same browser is then pointed at adResponse and added to container. An
        /// empty response leaves the browser loading the URL but never adds it to container, and a
        /// null adResponse throws at Length.
        /// </summary>
        internal void DisplayAd(Grid container, string adResponse)
        {
            GetAdView();
               if (adResponse.Length > 0)
               {
                   // Removes every backslash, so a response containing <a href=\"x\"> becomes <a
                   // href="x">.
                   adResponse = adResponse.Replace(@"\", "");

                try
                {
                    mWebBrowser.NavigateToString(adResponse);
                    container.Children.Add(mWebBrowser);
                }
                catch (System.InvalidOperationException)
                {
                    AdFailure();
                }
            }
        }



		/// <summary>
		/// The page signals that the ad has rendered; from here on, navigations are treated as
		/// clicks.
		/// </summary>
		void X_WebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            wb.Visibility = Visibility.Visible;

            mIsGetAdFromServer = false;
            AdSuccess();

        }

       void X_WebBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
            {
               AdFailure();
            }

        /// <summary>
        /// While the ad is loading, the navigation proceeds unchanged. After ScriptNotify, each
        /// navigation reports AdClick, is cancelled so the ad browser stays on its page, and its
        /// target is opened elsewhere.
        /// </summary>
        void X_WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            

            if (!mIsGetAdFromServer)
            {
                try
                {
                  AdClick();
                  
                  string targetStr =  string.Empty;
                    // If reading the URI throws, the target stays empty and is not treated as a
                    // store link.
                    try
                    {
                        targetStr = e.Uri.AbsoluteUri;
                    }
                    catch (Exception)
                    {
                    }

                    if (IsGotoMarketPlace(targetStr))
                    {
                        string id = GetMarketId(targetStr);
                        OpenMarketDetail(id);
                    }
                    else
                    {
                       // isInAppBrowser starts as true and nothing in this class changes it, so
                       // this branch is the one taken.
                       if (isInAppBrowser) { mParent.OpenInAppExplorer(e.Uri); }
                       else
                       {
                            WebBrowserTask webBrowserTask = new WebBrowserTask();
                    
                            webBrowserTask.Uri = e.Uri;
                            webBrowserTask.Show();

                           

                       }
                    }

                    
                    
                }
                catch
                {
                }
                // Cancelled even when opening the target failed, since the surrounding catch
                // swallows the error.
                e.Cancel = true;
            }


            
        }

        /// <summary>
        /// Opens the store page and returns true for a store URL, otherwise returns false; true is
        /// returned even when no id could be extracted and nothing opens.
        /// </summary>
        internal static bool GotoMarketPlace(string url)
        {
            if (IsGotoMarketPlace(url))
            {
                string id = GetMarketId(url);
                OpenMarketDetail(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any URL containing the store host name matches; a null url throws.
        /// </summary>
        internal static bool IsGotoMarketPlace(string url)
        {
     return (url.StartsWith("http://www.windowsphone.com") || url.Contains("www.windowsphone.com") || url.Contains("windowsphone.com"));
        }



        /// <summary>
        /// Takes the 36 characters after "apps/" or, if that is absent, after "appid=". If neither
        /// is found, or the URL is too short for 36 characters, the id is empty and
        /// OpenMarketDetail then does nothing.
        /// </summary>
        static  string GetMarketId(string url)
        {
            string temp = string.Empty;
          
            try
            {
                string apps = "apps/";
                int applocation = url.IndexOf(apps);
                if (applocation == -1)
                {
                    apps = "appid=";
                    applocation = url.IndexOf(apps);
                }
                if (applocation == -1)
                {
                    return temp;
                }


                try
                {
                    // For a URL with apps/ followed by a 36-character id and then more path, the
                    // start index is applocation + 5 and the trailing path is dropped.
                    temp = url.Substring(applocation + apps.Length, 36);
                }
                catch { }
            }
            catch
            {
            }
            return temp;

        }


        /// <summary>
        /// Opens the store detail page for an application id; exceptions from the task are
        /// swallowed.
        /// </summary>
        static void OpenMarketDetail(string id)
        {
            if (string.IsNullOrEmpty(id)) { return; }

            try
            {
                Microsoft.Phone.Tasks.MarketplaceDetailTask detailsTask = 
                    new Microsoft.Phone.Tasks.MarketplaceDetailTask
                    {
                        ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications,
                        ContentIdentifier = id
                    };
                detailsTask.Show();
            
            }
            catch (Exception)
            {
                
            }
           
        }



        /// <summary>
        /// Chooses whether click targets go to the host's in-app explorer or to the system browser.
        /// </summary>
        bool isInAppBrowser = true;

    }
}
