/*
 * Page that shows the web browser stored in CommonUtil.InAppFullScreenAdWebBrowser, sized 480 by
 * 800 inside LayoutRoot; that browser must not already have another parent.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace MelteRa
{
    public partial class FullScreenAd : PhoneApplicationPage
    {
        public FullScreenAd()
        {
            InitializeComponent();

            WebBrowser browser = CommonUtil.InAppFullScreenAdWebBrowser;

            browser.Height = 800;
            browser.Width = 480;
            this.LayoutRoot.Children.Add(browser);
        }
    }
}
