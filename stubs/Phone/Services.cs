// Stand-ins for the phone's services that the app calls: the store's license and tasks, the network
// type, the isolated storage settings, the dispatcher timer, the mtiks analytics and the ad control.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Windows;
using Stubs;

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        // The stand-in store answers trial; only a test's own call makes it answer paid.
        internal static bool Paid;

        public bool IsTrial() => !Paid;
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public MarketplaceContentType ContentType { get; set; }

        public void Show() => Device.Out.WriteLine("store: " + ContentType + " page of " + (ContentIdentifier ?? "this app"));
    }

    public class MarketplaceReviewTask
    {
        public void Show() => Device.Out.WriteLine("store: review of this app");
    }

    public class MarketplaceSearchTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public string SearchTerms { get; set; }

        public void Show() => Device.Out.WriteLine("store: search of " + ContentType + " for " + SearchTerms);
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211 }

    public static class NetworkInterface
    {
        /// <summary>
        /// The type of the machine's first interface that is up, other than loopback; None when none is.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType =>
            System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .Select(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet)
                .FirstOrDefault(NetworkInterfaceType.None);
    }
}

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        const string FileName = "ApplicationSettings.json";

        static IsolatedStorageSettings applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        static IsolatedStorageFile Store => IsolatedStorageFile.GetUserStoreForApplication();

        public bool Contains(string key) => ContainsKey(key);

        public void Save()
        {
            using (Stream file = Store.OpenFile(FileName, FileMode.Create))
                JsonSerializer.Serialize(file, this);
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();

            if (Store.FileExists(FileName))
            {
                using (Stream file = Store.OpenFile(FileName, FileMode.Open))
                {
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(file))
                        settings.Add(pair.Key, pair.Value);
                }
            }

            return settings;
        }
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        // Keeps started timers alive until they are stopped, as on the phone while the app runs.
        static readonly Dictionary<DispatcherTimer, Timer> Started = new Dictionary<DispatcherTimer, Timer>();

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        /// <summary>
        /// Ticks on the UI thread that started the timer; a timer that runs goes on as it is.
        /// </summary>
        public void Start()
        {
            SynchronizationContext ui = SynchronizationContext.Current;
            if (!Started.ContainsKey(this))
                Started[this] = new Timer(_ => ui.Post(__ => Tick?.Invoke(this, EventArgs.Empty), null), null, Interval, Interval);
        }

        public void Stop()
        {
            if (Started.Remove(this, out Timer timer))
                timer.Dispose();
        }
    }
}

namespace com.mtiks.winmobile
{
    public class mtiks
    {
        public static mtiks Instance { get; } = new mtiks();

        public void Start(string appId, Assembly assembly) => Device.Out.WriteLine("mtiks: start");

        public void Stop() => Device.Out.WriteLine("mtiks: stop");

        public void postEventAttributes(string eventName) => Device.Out.WriteLine("mtiks: " + eventName);

        public void AddException(Exception ex) => Device.Out.WriteLine("mtiks: exception " + ex.Message);
    }
}

namespace Stubs
{
    public class AdControl : FrameworkElement
    {
        int refreshes;

        public void Refresh() => refreshes++;

        internal override string Screen => "[ad #" + refreshes + "]";
    }
}
