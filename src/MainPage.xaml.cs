/*
 * Fetches the device's public address and location as XML from a web service and shows them, with
 * city, region and country replaced by placeholders in trial mode. OnNavigatedTo starts a fetch
 * through GetIP only while App.WasTombstoned is set, and the WebClient's completion handler fills
 * the labels and re-enables the Add to History button. That button prepends an entry to a
 * semicolon-separated string in application settings, which the history page reads back. The app
 * bar wires refresh, history, about and settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.Text;
using Microsoft.Phone.Net.NetworkInformation;
using com.mtiks.winmobile;
using Microsoft.Phone.Marketplace;

namespace IPFinder
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// One shared client lets IsBusy skip a second request while one is in flight; its
        /// completion handler is attached once in the constructor.
        /// </summary>
        WebClient wc = new WebClient();
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Refreshed on every navigation to this page, before any fetch, so the completion handler
        /// formats with the current license.
        /// </summary>
        bool isTrial;
        /// <summary>
        /// Kept as a field so GetIP and the completion handler can disable and re-enable it.
        /// </summary>
        ApplicationBarIconButton icoAddToHistory;

        public MainPage()
        {
            InitializeComponent();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 30);
            dt.Tick += new EventHandler(dt_Tick);
            // Unlike the other pages, this timer has no Loaded or Unloaded handlers, so it ticks
            // from construction on, whether or not the page is shown.
            dt.Start();

            InitializeAppBar();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);

            // A new page, as after tombstoning, has no address yet, even when Back from another
            // page has just cleared the flag.
            App.WasTombstoned = true;
        }

        private void InitializeAppBar()
        {
            ApplicationBar appBar = new ApplicationBar();

            ApplicationBarIconButton icoRefresh = new ApplicationBarIconButton(new Uri("images/appbar.sync.rest.png", UriKind.Relative));
            icoRefresh.Text = "Refresh";
            icoRefresh.Click += new EventHandler (icoRefresh_Click);
            appBar.Buttons.Add(icoRefresh);

            icoAddToHistory = new ApplicationBarIconButton(new Uri("images/appbar.save.rest.png", UriKind.Relative));
            icoAddToHistory.Text = "Add to Hist";
            icoAddToHistory.Click += new EventHandler(icoAddToHistory_Click);
            appBar.Buttons.Add(icoAddToHistory);

            ApplicationBarIconButton icoHistory = new ApplicationBarIconButton(new Uri("images/appbar.folder.rest.png", UriKind.Relative));
            icoHistory.Text = "History";
            icoHistory.Click += new EventHandler(icoHistory_Click);
            appBar.Buttons.Add(icoHistory);

            ApplicationBarIconButton icoAbout = new ApplicationBarIconButton(new Uri("images/appbar.questionmark.rest.png", UriKind.Relative));
            icoAbout.Text = "About";
            icoAbout.Click += new EventHandler(icoAbout_Click);
            appBar.Buttons.Add(icoAbout);

            ApplicationBarMenuItem miSettings = new ApplicationBarMenuItem();
            miSettings.Text = "Settings";
            miSettings.Click += new EventHandler(miSettings_Click);
            appBar.MenuItems.Add(miSettings);

            this.ApplicationBar = appBar;
            this.ApplicationBar.IsMenuEnabled = true;
        }

        /// <summary>
        /// A fetch only runs when WasTombstoned is true, which App sets on launch and on resume
        /// after tombstoning, a new page sets, and the history button also sets before leaving
        /// this page.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            isTrial = CheckIsTrial();

            // The flag isn't cleared here, so it stays set until a Back press on the history or
            // about page clears it; each return to this page until then fetches again.
            if (App.WasTombstoned)
            {
                GetIP();
            }
        }

        private void GetIP()
        {
            // Disabled until a parse succeeds, so history can't record the "Refreshing..." or
            // no-connection text; the offline branch and the catch leave it disabled.
            icoAddToHistory.IsEnabled = false;

            try
            {
                // Both checks must pass: a network reported available and an interface type other
                // than None.
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() && Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.None)
                {
                    // While a request is running, a new tap only disables the button; the running
                    // request's completion re-enables it.
                    if (!wc.IsBusy)
                    {
                        tbMyIP.FontSize = 40;
                        tbMyIP.Text = "Refreshing...";

                        wc.OpenReadAsync(new Uri("http://freegeoip.net/xml/"));
                        mtiks.Instance.postEventAttributes("FetchIP");
                    }
                }
                else
                {
                    tbMyIP.FontSize = 28;
                    tbMyIP.Text = "No network connection available!";
                    tbIPInfo.Text = string.Empty;
                    tbIPLocWarning.Visibility = System.Windows.Visibility.Collapsed;
                    mtiks.Instance.postEventAttributes("NoConnection");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or from starting the request shows the offline
                // message and is reported to analytics with the exception attached.
                tbMyIP.FontSize = 28;
                tbMyIP.Text = "No network connection available!";
                tbIPInfo.Text = string.Empty;
                tbIPLocWarning.Visibility = System.Windows.Visibility.Collapsed;

                mtiks.Instance.postEventAttributes("ErrorInGetIP");
                mtiks.Instance.AddException(ex);
            }
        }

        private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // A transport error shows the same message as having no network, logs no analytics
            // event, and leaves the history button disabled.
            if (e.Error != null)
            {
                tbMyIP.FontSize = 28;
                tbMyIP.Text = "No network connection available!";
                tbIPInfo.Text = string.Empty;
                tbIPLocWarning.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            XDocument xdoc;

            // Content that isn't XML, such as a network's sign-in page, shows the no-connection
            // message too.
            try
            {
                using (System.IO.Stream result = e.Result)
                {
                    xdoc = XDocument.Load(result);
                }
            }
            catch (System.Xml.XmlException)
            {
                tbMyIP.FontSize = 28;
                tbMyIP.Text = "No network connection available!";
                tbIPInfo.Text = string.Empty;
                tbIPLocWarning.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            StringBuilder sb = new StringBuilder();

            // If several Ip elements come back the last one wins; if there are none, the label
            // keeps "Refreshing..." and the rest still runs.
            foreach (XElement xe in xdoc.Descendants("Ip"))
            {
                tbMyIP.Text = xe.Value;
            }

            sb.Append("Network Type: " + NetworkInterface.NetworkInterfaceType + "\r\n");

            foreach (XElement xe in xdoc.Descendants("Latitude"))
            {
                sb.Append("Latitude: " + xe.Value + "\r\n");
            }

            foreach (XElement xe in xdoc.Descendants("Longitude"))
            {
                sb.Append("Longitude: " + xe.Value + "\r\n");
            }

            foreach (XElement xe in xdoc.Descendants("City"))
            {
                if (isTrial)
                    sb.Append("City: Pro version only\r\n");
                else
                {
                    // Blank or whitespace-only city values show N/A; country has no such check.
                    if (xe.Value.Trim() == "")
                        sb.Append("City: N/A\r\n");
                    else
                        sb.Append("City: " + xe.Value + "\r\n");
                }
            }

            foreach (XElement xe in xdoc.Descendants("RegionName"))
            {
                if (isTrial)
                    sb.Append("Region: Pro version only\r\n");
                else
                {
                    if (xe.Value.Trim() == "")
                        sb.Append("Region: N/A\r\n");
                    else
                        sb.Append("Region: " + xe.Value + "\r\n");
                }
            }

            foreach (XElement xe in xdoc.Descendants("CountryName"))
            {
                // Country is the last line, so it gets no line break; in trial mode the three
                // location lines read "Pro version only".
                if (isTrial)
                    sb.Append("Country: Pro version only");
                else
                    sb.Append("Country: " + xe.Value);
            }

            tbIPInfo.Text = sb.ToString();
            // Only a parsed response reaches this line, so only a shown address can be saved to
            // history.
            icoAddToHistory.IsEnabled = true;

            if (isTrial)
            {
                grdAd.Visibility = System.Windows.Visibility.Visible;
                tbIPLocWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                grdAd.Visibility = System.Windows.Visibility.Collapsed;
                tbIPLocWarning.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void icoRefresh_Click(object sender, EventArgs e)
        {
            // Refresh fetches whatever the flag says and also refreshes the ad at once instead of
            // waiting for the timer.
            GetIP();
            adControl1.Refresh();

            mtiks.Instance.postEventAttributes("RefreshIP");
        }

        private void icoAddToHistory_Click(object sender, EventArgs e)
        {
            // New entries go in front: with "A;" stored, saving B stores "B;A;", so the history
            // page lists the newest first. The saved text is the label's current content.
            string history = DateTime.Now.ToString() + " => " + tbMyIP.Text + ";";

            if (settings.Contains("IPHistory"))
            {
                history += settings["IPHistory"];
                settings["IPHistory"] = history;
            }
            else
            {
                settings.Add("IPHistory", history);
            }

            settings.Save();
            mtiks.Instance.postEventAttributes("AddToHistory");
        }

        private void icoHistory_Click(object sender, EventArgs e)
        {
            // Setting the flag makes the history page rebuild its list and read the address from
            // the query.
            App.WasTombstoned = true;
            NavigationService.Navigate(new Uri("/IPHistory.xaml?curIP=" + tbMyIP.Text, UriKind.Relative));
        }

        private void miSettings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void icoAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        void dt_Tick(object sender, EventArgs e)
        {
            adControl1.Refresh();
        }

        public static bool CheckIsTrial()
        {
            // A new LicenseInformation is read on each call, so the result follows the current
            // license; the other pages call this too.
            LicenseInformation license = new LicenseInformation();            
            return license.IsTrial();            
        }
    }
}
