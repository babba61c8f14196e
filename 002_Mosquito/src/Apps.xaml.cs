/*
 * Shows a fixed list of recommended apps in a list box and opens the phone's marketplace detail
 * page for the entry the user picks. The list is built before InitializeComponent and set as the
 * list box's data context. After each pick the selection is cleared so the same entry can be
 * chosen again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Mosquito
{
    public partial class Apps : PhoneApplicationPage
    {
        public List<MyApp> MyApps;
        public Apps()
        {
            MyApps = new List<MyApp>
            {
                new MyApp { Name = "今夜酒店特价", Desc="半价订酒店,同样价格住到更好酒", Link="af7e4d38-1ef7-4589-bbd9-5696c06c1750"},
                new MyApp { Name = "爱方格应用", Desc="为大家推荐大量的中文精品应用、免费游戏等", Link="6198ffb5-5715-4db8-a2a8-0e67665581cf"},
                new MyApp { Name = "贴纸天气", Desc="贴纸天气，给您不一样的体验", Link="3ec16cda-d92a-4af1-8a25-31527cfb3986"},
                new MyApp { Name = "板报", Desc="更懂你的私人资讯助手", Link="12812631-6a1e-4025-a410-691266038411"},
            };
            InitializeComponent();

            MainListBox.DataContext = MyApps;
        }

        /// <summary>
        /// Clearing SelectedItem below raises this handler again with no selection, which the null
        /// check skips.
        /// </summary>
        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var app = MainListBox.SelectedItem as MyApp;
            if (null != app)
            {
                MarketplaceDetailTask marketPlace = new MarketplaceDetailTask();
                // Link is passed as the marketplace content identifier of an application.
                marketPlace.ContentIdentifier = app.Link;
                marketPlace.ContentType = MarketplaceContentType.Applications;
                marketPlace.Show();
                MainListBox.SelectedItem = null;
            }
        }
    }
    public class MyApp
    {
        public string Name { get; set; }
        public string Link { get; set; }
        public string Desc { get; set; }
    }

}
