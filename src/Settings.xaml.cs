/*
 * Shows the settings page, with the ad grid visible only in trial mode per MainPage.CheckIsTrial,
 * and a 30-second timer refreshing the ad while the page is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Threading;

namespace IPFinder
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 30);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            // Runs only while the page is shown, so a page left by Back isn't kept alive.
            Loaded += (s, e) => dt.Start();
            Unloaded += (s, e) => dt.Stop();

            // The license is checked once, when the page is built, not on each visit.
            if (MainPage.CheckIsTrial())
            {
                grdAd.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grdAd.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void dt_Tick(object sender, EventArgs e)
        {
            adControl1.Refresh();
        }
    }
}
