// Stand-in for the phone itself: runs the app on one UI thread, prints its screen as text whenever it
// changes, and takes one input line at a time once the app is idle: a tap on the button, app bar
// button or menu item of that text, or the keys back, switch and tombstone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Stubs
{
    public static class Device
    {
        public static TextWriter Out { get; set; } = Console.Out;

        internal static PhoneApplicationFrame Frame { get; set; }

        static PhoneApplicationService Service => Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();

        public static void Launch() => Service.OnLaunching();

        /// <summary>
        /// Runs start on the UI thread, then the input, until the app closes or crashes.
        /// </summary>
        public static void Run(TextReader input, Action start)
        {
            var ui = new UIThread();
            var asked = new SemaphoreSlim(0);
            bool waiting = false, open = true;
            string shown = null;
            SynchronizationContext.SetSynchronizationContext(ui);
            ui.Post(_ => start(), null);

            new Thread(() =>
            {
                while (true)
                {
                    asked.Wait();
                    string line = input.ReadLine();
                    ui.Post(_ => { waiting = false; open = line != null && Input(line.Trim()); }, null);
                }
            }) { IsBackground = true }.Start();

            foreach (Action work in ui.Queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Application.Current.OnUnhandledException();
                    Out.WriteLine("the app crashed: " + ex);
                    return;
                }

                if (!open)
                {
                    Service.OnClosing();
                    return;
                }

                string screen = Screen();
                if (screen != shown)
                    Out.WriteLine(shown = screen);

                if (!waiting && ui.Idle)
                {
                    waiting = true;
                    asked.Release();
                }
            }
        }

        /// <summary>
        /// Acts on one input line; false when it closed the app.
        /// </summary>
        static bool Input(string line)
        {
            PhoneApplicationPage page = Frame.Pages.Peek();

            switch (line.ToLowerInvariant())
            {
                case "back":
                    return Frame.GoBack();
                case "switch":
                    Service.OnDeactivated();
                    Service.OnActivated(true);
                    Frame.ShowCurrent();
                    return true;
                case "tombstone":
                    Service.OnDeactivated();
                    Activator.CreateInstance(Application.Current.GetType());
                    Service.OnActivated(false);
                    Frame.Journal = new Queue<Uri>(page.NavigationService.Pages.Skip(1).Select(p => p.Source));
                    Frame.Navigate(page.Source);
                    return true;
            }

            Button button = page.Tree(true).OfType<Button>().FirstOrDefault(b => Is(b.Content, line));
            ApplicationBar bar = page.ApplicationBar ?? new ApplicationBar();
            ApplicationBarMenuItem item = bar.Buttons.Concat(MenuItems(bar)).FirstOrDefault(i => Is(i.Text, line));

            if (button != null)
                button.OnClick();
            else if (item == null)
                Out.WriteLine("nothing to tap: " + line);
            else if (!item.IsEnabled)
                Out.WriteLine(item.Text + " is disabled");
            else
                item.OnClick();

            return true;
        }

        static bool Is(object text, string line) => string.Equals(text as string, line, StringComparison.OrdinalIgnoreCase);

        static ApplicationBarMenuItem[] MenuItems(ApplicationBar bar) => bar.IsMenuEnabled ? bar.MenuItems.ToArray() : [];

        static string Screen()
        {
            PhoneApplicationPage page = Frame?.Pages.FirstOrDefault();
            if (page == null)
                return null;

            var lines = page.Tree(true).Select(e => e.Screen).Where(s => !string.IsNullOrEmpty(s)).ToList();
            ApplicationBar bar = page.ApplicationBar ?? new ApplicationBar();
            if (bar.Buttons.Count > 0)
                lines.Add("app bar: " + string.Join(" | ", bar.Buttons.Select(b => b.IsEnabled ? b.Text : b.Text + " (disabled)")));
            if (MenuItems(bar).Length > 0)
                lines.Add("menu: " + string.Join(" | ", MenuItems(bar).Select(i => i.Text)));
            return "----\n" + string.Join("\n", lines).Replace("\r", "");
        }

        /// <summary>
        /// The UI thread's context: what is posted runs in order on the UI thread, and it counts the
        /// asynchronous operations, such as WebClient's requests, that have not completed.
        /// </summary>
        class UIThread : SynchronizationContext
        {
            int pending;

            internal BlockingCollection<Action> Queue { get; } = new BlockingCollection<Action>();

            internal bool Idle => Volatile.Read(ref pending) == 0 && Queue.Count == 0;

            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref pending);

            // An operation counts as completed only after its completion is posted, and that may
            // already have run: an empty work item makes the device look at Idle again.
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pending);
                Queue.Add(() => { });
            }
        }
    }
}
