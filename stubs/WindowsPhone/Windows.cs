// Stand-in for the phone's Silverlight runtime: System.Windows, the elements, the application and the message box.
// No layout and no drawing: elements only hold what the app sets and reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct Duration
    {
        public TimeSpan TimeSpan { get; }
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
        // The names of the markup that made this object, for FindName and storyboard targets.
        internal Dictionary<string, object> NameScope;
    }

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public event EventHandler<MouseButtonEventArgs> MouseLeftButtonDown;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyUp;

        internal void RaiseMouseLeftButtonDown() { MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs()); }
        internal void RaiseKey(Key key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        /// <summary>
        /// Width and Height start at 0 in this stub; in Silverlight they start at NaN, which means
        /// the element is sized automatically.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name)
        {
            object found = null;
            NameScope?.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    /// <summary>An element's dictionary falls back to the application's, which holds the phone's theme.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>
        /// Silverlight's indexer looks only in the dictionary itself, while this one also falls
        /// back to the application's resources.
        /// </summary>
        public new object this[object key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value)) return value;
                ResourceDictionary app = Application.Current?.Resources;
                return app != null && app != this ? app[key] : null;
            }
            set { base[key] = value; }
        }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            bool light = WindowsPhone.Device.Current.Light;
            Color accent = Color.FromArgb(255, 27, 161, 226);
            Color background = light ? Color.FromArgb(255, 255, 255, 255) : Color.FromArgb(255, 0, 0, 0);
            Resources["PhoneAccentColor"] = accent;
            Resources["PhoneAccentBrush"] = new SolidColorBrush(accent);
            Resources["PhoneBackgroundColor"] = background;
            Resources["PhoneChromeBrush"] = new SolidColorBrush(light ? Color.FromArgb(255, 221, 221, 221) : Color.FromArgb(255, 31, 31, 31));
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(light ? Color.FromArgb(255, 0, 0, 0) : Color.FromArgb(255, 255, 255, 255));
            Resources["PhoneDarkThemeVisibility"] = light ? Visibility.Collapsed : Visibility.Visible;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>Returns false when no handler marked the exception handled.</summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            // These args carry no ExceptionObject, unlike Silverlight's, so handlers are not given
            // the exception passed in.
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return WindowsPhone.Device.Current.ShowMessage(messageBoxText, caption, button);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
