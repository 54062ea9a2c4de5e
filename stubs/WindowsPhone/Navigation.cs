// Stand-in for the phone's page navigation: the frame, its back stack, the pages and the toolkit's ListPicker.
// A request is carried out after its caller returns, one at a time.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; }
        public NavigatingCancelEventArgs(Uri uri) { Uri = uri; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();

        internal NavigationContext(Uri source)
        {
            string text = source.OriginalString;
            int query = text.IndexOf('?');
            if (query < 0) return;
            foreach (string pair in text.Substring(query + 1).Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        internal Uri Uri;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>The frame that the app made last: the one the device drives.</summary>
        internal static PhoneApplicationFrame Current;
        internal readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();
        /// <summary>The request not yet carried out; a newer one replaces it.</summary>
        internal Action Pending;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public PhoneApplicationFrame() { Current = this; }

        public bool Navigate(Uri source)
        {
            Pending = () => Forward(source);
            return true;
        }

        /// <summary>
        /// GoBack with nothing on the back stack calls the device's Close in this stub, whereas the
        /// phone's frame throws InvalidOperationException when there is no page to go back to.
        /// </summary>
        public void GoBack() { Pending = Back; }

        void Forward(Uri source)
        {
            var current = Content as PhoneApplicationPage;
            // The Cancel that a page sets in OnNavigatingFrom is never read here or in Back, so
            // the navigation always goes on; on the phone a cancelled navigation does not take
            // place.
            current?.OnNavigatingFrom(new NavigatingCancelEventArgs(source));
            Type pageType;
            try
            {
                pageType = XamlLoader.ClassOf(source);
            }
            catch (XamlParseException)
            {
                var failed = new NavigationFailedEventArgs();
                NavigationFailed?.Invoke(this, failed);
                if (failed.Handled) return;
                throw;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(pageType);
            if (current != null) BackStack.Push(current);
            Show(page, source);
        }

        void Back()
        {
            if (BackStack.Count == 0)
            {
                WindowsPhone.Device.Current.Close();
                return;
            }
            PhoneApplicationPage page = BackStack.Pop();
            (Content as PhoneApplicationPage)?.OnNavigatingFrom(new NavigatingCancelEventArgs(page.Uri));
            Show(page, page.Uri);
        }

        internal void Show(PhoneApplicationPage page, Uri source)
        {
            page.Uri = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(source);
            Content = page;
            var args = new NavigationEventArgs();
            Navigated?.Invoke(this, args);
            page.OnNavigatedTo(args);
            foreach (UIElement element in WindowsPhone.Device.Elements(page, false))
            {
                (element as FrameworkElement)?.RaiseLoaded();
            }
        }
    }

    /// <summary>The toolkit's picker: once it has items, the first is selected until another is picked.</summary>
    public class ListPicker : Control
    {
        int selectedIndex = -1;
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public ListPicker()
        {
            Items.CollectionChanged += (sender, e) => SelectedIndex = Items.Count == 0 ? -1 : Math.Max(selectedIndex, 0);
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        /// <summary>
        /// SelectedItem only has a getter in this stub; the toolkit's ListPicker also lets it be
        /// set.
        /// </summary>
        public object SelectedItem { get { return selectedIndex >= 0 ? Items[selectedIndex] : null; } }
    }
}
