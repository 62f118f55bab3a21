// Stand-in for the phone's shell: the app's lifetime events and the application bar.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());

        internal void OnActivated(bool preserved) => Activated?.Invoke(this, new ActivatedEventArgs { IsApplicationInstancePreserved = preserved });

        internal void OnDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());

        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        /// <summary>
        /// The icon is ignored in this stub, while the phone's button keeps it as IconUri.
        /// </summary>
        public ApplicationBarIconButton(Uri iconUri)
        {
        }
    }

    public class ApplicationBar
    {
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();

        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();

        public bool IsMenuEnabled { get; set; }
    }
}
