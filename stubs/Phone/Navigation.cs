// Stand-in for the phone's frame and pages: a URI opens the page of its view's x:Class with the URI's
// query, and Back shows the page below again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Stubs;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public Dictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public ApplicationBar ApplicationBar { get; set; }

        public PhoneApplicationFrame NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public event EventHandler<RoutedEventArgs> Loaded;

        public event EventHandler<RoutedEventArgs> Unloaded;

        internal Uri Source { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void OnBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
        }

        /// <summary>
        /// Loaded when the page comes on screen, unloaded when another page or Back takes its place.
        /// </summary>
        internal void OnShown(bool shown)
        {
            (shown ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class PhoneApplicationFrame
    {
        internal Stack<PhoneApplicationPage> Pages { get; } = new Stack<PhoneApplicationPage>();

        /// <summary>
        /// After a tombstone, the addresses of the pages that were below, top first; Back builds
        /// them anew.
        /// </summary>
        internal Queue<Uri> Journal { get; set; } = new Queue<Uri>();

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public PhoneApplicationFrame()
        {
            Device.Frame = this;
        }

        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            Assembly app = Application.Current.GetType().Assembly;
            using Stream view = app.GetManifestResourceStream(parts[0].TrimStart('/'));

            if (view == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }

            XName type = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Class";
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType((string)XElement.Load(view).Attribute(type)));
            page.NavigationService = this;
            page.Source = source;

            foreach (string[] pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                page.NavigationContext.QueryString[pair[0]] = Uri.UnescapeDataString(pair[1]);

            if (Pages.Count > 0)
                Pages.Peek().OnShown(false);

            Pages.Push(page);
            page.OnShown(true);
            ShowCurrent();
            return true;
        }

        internal void ShowCurrent()
        {
            Navigated?.Invoke(this, new NavigationEventArgs());
            Pages.Peek().OnNavigatedTo(new NavigationEventArgs());
        }

        /// <summary>
        /// Back on the current page; false when it was the first page, which closes the app.
        /// </summary>
        internal bool GoBack()
        {
            var e = new CancelEventArgs();
            Pages.Peek().OnBackKeyPress(e);

            if (e.Cancel)
                return true;

            Pages.Pop().OnShown(false);

            if (Pages.Count == 0)
                return Journal.Count > 0 && Navigate(Journal.Dequeue());

            Pages.Peek().OnShown(true);
            ShowCurrent();
            return true;
        }
    }
}
