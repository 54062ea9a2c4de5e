// Stand-in for the phone's Silverlight controls, shapes, brushes, images, storyboards and input events,
// with the toolkit's AutoCompleteBox. Nothing is drawn: the device prints what they hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum AutoCompleteFilterMode { None, StartsWith }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }
        /// <summary>
        /// Focus only reports IsEnabled and moves no focus in this stub, unlike Silverlight, where
        /// it sets keyboard focus on the control.
        /// </summary>
        public bool Focus() { return IsEnabled; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition { }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        // No layout here: the row only says where the phone would draw the element.
        public static void SetRow(UIElement element, int value) { }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    /// <summary>The toolkit's text box whose suggestions are the ItemsSource entries that Text filters.</summary>
    public class AutoCompleteBox : Control
    {
        public IEnumerable ItemsSource { get; set; }
        public string Text { get; set; } = "";
        public AutoCompleteFilterMode FilterMode { get; set; } = AutoCompleteFilterMode.StartsWith;

        internal List<string> Suggestions
        {
            get
            {
                if (Text.Length == 0 || ItemsSource == null) return new List<string>();
                return ItemsSource.Cast<object>().Select(item => item.ToString())
                    .Where(item => FilterMode == AutoCompleteFilterMode.None || item.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase))
                    .ToList();
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Rectangle : Shape { }
    public class Ellipse : Shape { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush(Color color) { Color = color; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public Uri UriSource { get; set; }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public override string ToString() { return UriSource.OriginalString; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public event EventHandler Completed;
        internal string TargetName, TargetProperty;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        // "(UIElement.Opacity)" and "Opacity" both name the target's Opacity.
        internal void Apply(double? value)
        {
            if (!value.HasValue) return;
            object target = NameScope[TargetName];
            string property = TargetProperty.Trim('(', ')');
            target.GetType().GetProperty(property.Substring(property.LastIndexOf('.') + 1)).SetValue(target, value.Value);
        }
    }

    /// <summary>Each animation sets From at once and To at its end; Completed follows the longest Duration.</summary>
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }
        public static void SetTargetProperty(Timeline element, string path) { element.TargetProperty = path; }

        public void Begin()
        {
            TimeSpan longest = TimeSpan.Zero;
            foreach (DoubleAnimation animation in Children)
            {
                animation.Apply(animation.From);
                if (animation.Duration.TimeSpan > longest) longest = animation.Duration.TimeSpan;
            }
            Dispatcher.Current.Schedule(this, longest, () =>
            {
                foreach (DoubleAnimation animation in Children) animation.Apply(animation.To);
                RaiseCompleted();
            });
        }
    }
}

namespace System.Windows.Input
{
    public enum Key { Unknown, Enter, Back }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; }
        public KeyEventArgs(Key key) { Key = key; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs { }
}
