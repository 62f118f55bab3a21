/*
 * Builds the about page. The constructor picks trial or paid wording, and shows or hides the ad
 * grid and the buy button, from MainPage.CheckIsTrial. It also starts a 30-second timer that
 * refreshes the ad. Each button logs an analytics event before it opens a Marketplace task. The
 * Back key clears App.WasTombstoned so the main page keeps its result instead of fetching again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Text;
using System.Windows.Threading;
using com.mtiks.winmobile;

namespace IPFinder
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 30);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            // Runs only while the page is shown, so a page left by Back isn't kept alive.
            Loaded += (s, e) => dt.Start();
            Unloaded += (s, e) => dt.Stop();

            bool isTrial = MainPage.CheckIsTrial();
            string typeOfVersion;
            StringBuilder sb = new StringBuilder();

            if (isTrial)
            {
                typeOfVersion = "FREE/TRIAL";
                grdAd.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                typeOfVersion = "PRO";
                grdAd.Visibility = System.Windows.Visibility.Collapsed;
            }

            // AppendFormat adds no line end, so the sentence appended next continues the same
            // paragraph; in trial mode the text ends "...FREE/TRIAL version of the app. Please buy
            // the full version below." followed by a line break.
            sb.AppendFormat("IP Finder is brought to you by Northwind Labs.\r\n\r\nThis is the {0} version of the app.", typeOfVersion);

            if (isTrial)
            {
                sb.AppendLine(" Please buy the full version below.");
                btnBuyFullVersion.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                sb.AppendLine(" Thanks for purchasing.");
                btnBuyFullVersion.Visibility = System.Windows.Visibility.Collapsed;
                // Only the paid layout adds these extra line breaks around the second and third
                // text blocks.
                tbAbout2.Text += "\r\n";
                tbAbout3.Text = "\r\n" + tbAbout3.Text + "\r\n";
            }

            tbAbout1.Text = sb.ToString();
        }

        void dt_Tick(object sender, EventArgs e)
        {
            adControl1.Refresh();
        }

        private void btnBuyFullVersion_Click(object sender, RoutedEventArgs e)
        {
            mtiks.Instance.postEventAttributes("BuyFullVersion");

            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            // A null ContentIdentifier makes the task open this app's own Marketplace page.
            marketplaceDetailTask.ContentIdentifier = null;
            marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketplaceDetailTask.Show();
        }

        private void btnRateApp_Click(object sender, RoutedEventArgs e)
        {
            mtiks.Instance.postEventAttributes("RateApp");

            MarketplaceReviewTask review = new MarketplaceReviewTask();
            review.Show();
        }

        private void btnOtherApps_Click(object sender, RoutedEventArgs e)
        {
            mtiks.Instance.postEventAttributes("ViewOtherApps");

            MarketplaceSearchTask search = new MarketplaceSearchTask();
            search.ContentType = MarketplaceContentType.Applications;
            search.SearchTerms = "Jamie Rivera";
            search.Show();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the flag on Back tells MainPage.OnNavigatedTo not to fetch the address
            // again.
            App.WasTombstoned = false;
        }
    }
}
