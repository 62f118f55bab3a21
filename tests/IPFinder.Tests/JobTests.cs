using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Phone.Marketplace;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPFinder.Tests
{
    /// <summary>
    /// Each job run from the start as a user runs it: lines typed in, the screens read back, with the
    /// stand-in location service in this process.
    /// </summary>
    public class JobTests
    {
        static readonly string Table = Path.Combine(AppContext.BaseDirectory, "geoip.csv");
        /// <summary>
        /// Port 0 lets the system choose a free port, and Port below reads it back, so these three
        /// fields must stay in this order.
        /// </summary>
        static TcpListener service = FreeGeoIp.Program.Start(0, Table);
        static readonly int Port = ((IPEndPoint)service.LocalEndpoint).Port;
        /// <summary>
        /// The same process-wide object the app loads, so what the constructor removes here is gone
        /// for the app too.
        /// </summary>
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and undoes any
        /// proxy, license or history that an earlier test changed.
        /// </summary>
        public JobTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            LicenseInformation.Paid = false;
            settings.Remove("IPHistory");
            settings.Save();
        }

        /// <summary>
        /// Runs the app with these steps as its input: a string is a typed line, an action runs once
        /// the app is idle before the next line. Returns the screens and messages it printed.
        /// </summary>
        static string Run(params object[] steps)
        {
            var output = new StringWriter();
            Device.Out = output;
            // Blocks until the app closes or crashes, so the writer holds everything the run
            // printed.
            PhoneHost.Program.Run(new Steps(steps));
            return output.ToString();
        }

        /// <summary>
        /// Each screen begins with "----", so this is the last screen printed, together with any
        /// lines that came after it.
        /// </summary>
        static string LastScreen(string output) => output.Substring(output.LastIndexOf("----"));

        class Steps(object[] steps) : TextReader
        {
            int next;

            public override string ReadLine()
            {
                // The device calls ReadLine on its input thread only once the app is idle, so an
                // action runs with no lookup pending, and any actions after the last line run
                // before the null that closes the app. For example, steps (a, "Refresh") run a and
                // return "Refresh", and the next call returns null.
                for (; next < steps.Length; next++)
                {
                    if (steps[next] is string line)
                    {
                        next++;
                        return line;
                    }
                    ((Action)steps[next])();
                }
                return null;
            }
        }

        [Fact]
        public void LaunchInTheTrialLooksUpTheAddress()
        {
            string screen = LastScreen(Run());

            // In the trial the city, region and country are held back, and the ad has not been
            // refreshed yet.
            Assert.Matches(@"my ip\n127\.0\.0\.1\nNetwork Type: \w+\nLatitude: 51\.5\nLongitude: -0\.12\n"
                + @"City: Pro version only\nRegion: Pro version only\nCountry: Pro version only\n\[ad #0\]\n"
                + @"app bar: Refresh \| Add to Hist \| History \| About\n", screen);
            Assert.DoesNotContain("may not be exact", screen);
        }

        [Fact]
        public void LaunchInThePaidEditionShowsTheLocation()
        {
            LicenseInformation.Paid = true;
            string screen = LastScreen(Run());

            Assert.Contains("City: Localhost\nRegion: N/A\nCountry: Loopback Land\n"
                + "The location comes from the IP address and may not be exact.\napp bar", screen);
            Assert.DoesNotContain("[ad #", screen);
        }

        [Fact]
        public void RefreshWithoutTheServiceSaysSoAndKeepsAddToHistDisabled()
        {
            // A second server that answers with an HTML page instead of the service's XML; it
            // accepts just one connection.
            var portal = new TcpListener(IPAddress.Loopback, 0);
            portal.Start();
            portal.AcceptTcpClientAsync().ContinueWith(client =>
            {
                var request = new StreamReader(client.Result.GetStream());
                while (request.ReadLine() != "")
                {
                }
                client.Result.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n<html>Sign in"));
                client.Result.Close();
            });

            // The launch lookup finishes before the first action, because input is read only when
            // the app is idle. The first Refresh then reaches the HTML page, and the second finds
            // no service. The third reaches the service started again on the same port, and that
            // new listener stays in the static field for later tests.
            string output = Run(() => { WebRequest.DefaultWebProxy = new WebProxy("http://" + portal.LocalEndpoint); }, "Refresh",
                () => { WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port); service.Stop(); }, "Refresh", "Add to Hist",
                () => { service = FreeGeoIp.Program.Start(Port, Table); }, "Refresh");
            string[] screens = output.Split("----");

            // Each failed Refresh refreshes the ad once more, and neither one enables Add to Hist.
            Assert.Contains(screens, s => s.Contains("No network connection available!\n[ad #1]\napp bar: Refresh | Add to Hist (disabled)"));
            Assert.Contains(screens, s => s.Contains("No network connection available!\n[ad #2]\napp bar: Refresh | Add to Hist (disabled)"));
            // The device prints this when a disabled app bar item is tapped.
            Assert.Contains("Add to Hist is disabled", output);
            Assert.False(settings.Contains("IPHistory"));
            Assert.Contains("127.0.0.1\nNetwork Type", LastScreen(output));
        }

        [Fact]
        public void SwitchKeepsTheResultAndTombstoneLooksUpAgain()
        {
            string output = Run("switch", "tombstone");
            string switched = output.Substring(output.IndexOf("FastAppSwitch"));

            // Before the switch, only the launch looks up the address. The lines after it show the
            // switch keeping the result and the tombstone looking the address up again.
            Assert.Single(Regex.Matches(output.Remove(output.IndexOf("FastAppSwitch")), "FetchIP"));
            Assert.Matches(@"^FastAppSwitch\nmtiks: stop\nmtiks: start\nmtiks: TombstoneReturn\nmtiks: FetchIP\n", switched);
            Assert.Contains("127.0.0.1\nNetwork Type", LastScreen(output));
            // After each tombstone, back finds only the rebuilt top page and builds the main page
            // anew from the frame's journal. Together with the launch, that is three address
            // screens.
            Assert.Equal(3, Regex.Matches(Run("About", "tombstone", "back", "History", "tombstone", "back"), @"my ip\n127\.0\.0\.1\n").Count);
        }

        [Fact]
        public void AddToHistPutsEntriesInFrontAndSavesThem()
        {
            // The pause keeps the two entries' times more than a second apart, so the newer entry
            // can be told from the older one.
            Run("Add to Hist", () => Thread.Sleep(1100), "Add to Hist");

            // The anchored pattern expects exactly two entries, each written as "time =>
            // address;".
            Match entries = Regex.Match((string)settings["IPHistory"], @"^(.+) => 127\.0\.0\.1;(.+) => 127\.0\.0\.1;$");
            Assert.True(DateTime.Parse(entries.Groups[1].Value) > DateTime.Parse(entries.Groups[2].Value));
        }

        [Fact]
        public void HistoryListsTheEntriesUnderTheCurrentAddress()
        {
            string[] screens = Run("History", "back", "Add to Hist", "Add to Hist", "History").Split("----");

            // The first History visit lists nothing, because the constructor cleared the history.
            Assert.Contains("history\nCurrent IP: 127.0.0.1\n[clear history]", screens[3]);
            Assert.Matches(@"history\nCurrent IP: 127\.0\.0\.1\n.+ => 127\.0\.0\.1\n.+ => 127\.0\.0\.1\n\[clear history\]", screens.Last());
        }

        [Fact]
        public void ClearHistoryEmptiesTheListAndTheSavedHistory()
        {
            string output = Run("Add to Hist", "History", "clear history", "back", "History");

            // The message box is printed before the screen that shows the emptied list.
            Assert.Contains("message box: Success: History cleared! [OK]\nmtiks: ClearHistory\n----\nIP FINDER\nhistory\nCurrent IP: 127.0.0.1\n[clear history]", output);
            Assert.Contains("Current IP: 127.0.0.1\n[clear history]", LastScreen(output));
            Assert.False(settings.Contains("IPHistory"));
        }

        [Fact]
        public void AboutTellsTheEditionAndOpensTheStore()
        {
            string trial = Run("About", "buy full version", "rate this app", "other apps");
            LicenseInformation.Paid = true;
            string paid = Run("About");

            Assert.Contains("This is the FREE/TRIAL version of the app. Please buy the full version below.\n\n[buy full version]", trial);
            Assert.Contains("store: Applications page of this app\nmtiks: RateApp\nstore: review of this app\n"
                + "mtiks: ViewOtherApps\nstore: search of Applications for Jamie Rivera", trial);
            Assert.Contains("This is the PRO version of the app. Thanks for purchasing.", paid);
            Assert.DoesNotContain("[buy full version]", paid);
        }

        [Fact]
        public void SettingsFromTheMenuShowsTheAdInTheTrial()
        {
            Assert.Contains("settings\n[ad #0]", LastScreen(Run("Settings")));
        }

        [Fact]
        public void BackFromHistoryAndAboutShowsTheLastResultWithoutALookup()
        {
            string output = Run("History", "back", "About", "back");

            Assert.Single(Regex.Matches(output, "FetchIP"));
            Assert.Contains("my ip\n127.0.0.1\nNetwork Type", LastScreen(output));
        }

        [Fact]
        public void TheAdRefreshesEveryThirtySeconds()
        {
            // The sleep runs on the device's input thread, so the UI thread keeps handling the ad
            // timer's ticks while the app waits for input.
            Assert.Contains("[ad #1]", Run(() => Thread.Sleep(31000)));
        }
    }
}
