// Stand-in for the phone's Microsoft.Phone services (lifetime, tasks, licence) and for the two ad controls.
// The licence is a trial; tasks and ads reach nothing: the device prints what the phone would open.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService() { Current = this; }

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { WindowsPhone.Device.Current.Open(this); }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() { WindowsPhone.Device.Current.Open(this); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { WindowsPhone.Device.Current.Open(this); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() { WindowsPhone.Device.Current.Open(this); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>The app is unpaid. Only a test's own call sets this.</summary>
        internal static bool Paid;

        public bool IsTrial() { return !Paid; }
    }
}

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs { }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>pubCenter's ad: no ad server can be reached, so once shown it reports an error.</summary>
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public string CountryOrRegion { get; set; }
        public event EventHandler AdRefreshed;
        public event EventHandler<AdErrorEventArgs> ErrorOccurred;

        public AdControl()
        {
            Loaded += (sender, e) => ErrorOccurred?.Invoke(this, new AdErrorEventArgs());
        }
    }
}

namespace AdDuplex
{
    public class AdControl : Control
    {
        public string AppId { get; set; }
    }
}
