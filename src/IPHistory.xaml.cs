/*
 * Shows the saved address history and the current address passed in the query string. The list is
 * read from the application settings key that MainPage writes, one string whose entries each end
 * in a semicolon. It is rebuilt only when App.WasTombstoned is set, and the Back key clears that
 * flag so the main page doesn't refetch. A 30-second timer refreshes the ad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using com.mtiks.winmobile;

namespace IPFinder
{
    public partial class IPHistory : PhoneApplicationPage
    {
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public IPHistory()
        {
            InitializeComponent();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 30);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            // Runs only while the page is shown, so a page left by Back isn't kept alive.
            Loaded += (s, e) => dt.Start();
            Unloaded += (s, e) => dt.Stop();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // When the flag is false, as after a fast app switch that kept this page in memory,
            // the list already on screen is kept.
            if (App.WasTombstoned)
            {
                lbHistory.Items.Clear();

                if (settings.Contains("IPHistory"))
                {
                    // Entries are stored newest first, so "B;A;" splits into "B", "A" and a
                    // trailing empty string, which the loop below drops.
                    string[] strListFinal = settings["IPHistory"].ToString().Split(';');

                    for (int i = 0; i < strListFinal.Length; i++)
                    {
                        if (strListFinal[i].Trim() != "")
                            lbHistory.Items.Add(strListFinal[i]);
                    }
                }

                // curIP must be in the query; it holds whatever text the main page label showed
                // when History was tapped.
                tbMyIP.Text = "Current IP: " + NavigationContext.QueryString["curIP"];

                if (MainPage.CheckIsTrial())
                {
                    grdAd.Visibility = System.Windows.Visibility.Visible;
                    // Without the ad the list gets 80 more pixels, 530 against 450.
                    spHistory.Height = 450;
                    lbHistory.Height = 450;
                }
                else
                {
                    grdAd.Visibility = System.Windows.Visibility.Collapsed;
                    spHistory.Height = 530;
                    lbHistory.Height = 530;
                }
            }

            mtiks.Instance.postEventAttributes("ViewHistory");
        }

        private void btnClearHistory_Click(object sender, RoutedEventArgs e)
        {
            settings.Remove("IPHistory");
            settings.Save();
            lbHistory.Items.Clear();
            MessageBox.Show("History cleared!", "Success", MessageBoxButton.OK);
            mtiks.Instance.postEventAttributes("ClearHistory");
        }

        void dt_Tick(object sender, EventArgs e)
        {
            adControl1.Refresh();
        }

        private void  PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App.WasTombstoned = false;
        }
    }
}
