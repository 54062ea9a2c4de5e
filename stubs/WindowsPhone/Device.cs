// Stand-in for the phone itself: it starts the app, takes the player's commands and prints the screen.
// The console in stubs/Emulator and the tests drive it alike.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;

namespace WindowsPhone
{
    public class Device
    {
        internal static Device Current;
        internal readonly bool Light;
        readonly TextWriter output;
        TextReader input;
        Application app;
        PhoneApplicationFrame frame;
        bool inBackground;

        public bool Closed { get; private set; }
        /// <summary>The exception that closed the app, if one did.</summary>
        public Exception Crash { get; private set; }
        public PhoneApplicationPage Page { get { return frame?.Content as PhoneApplicationPage; } }

        /// <param name="musicFolder">The phone's music collection: song files and .m3u playlists.</param>
        /// <param name="playing">The phone's player is playing when the app starts.</param>
        /// <param name="light">The light theme.</param>
        public Device(string musicFolder, TextWriter output, bool playing = false, bool light = false)
        {
            Current = this;
            Light = light;
            this.output = output;
            Dispatcher.Current = new Dispatcher();
            MediaLibrary.Folder = musicFolder;
            MediaPlayer.Reset(playing);
        }

        /// <summary>Makes the app, starts its lifetime objects, raises Launching and opens the manifest's start page.</summary>
        public void Start(Func<Application> makeApp)
        {
            Guard(() =>
            {
                app = makeApp();
                foreach (IApplicationService service in app.ApplicationLifetimeObjects.OfType<IApplicationService>())
                {
                    service.StartService(new ApplicationServiceContext());
                }
                PhoneApplicationService.Current.RaiseLaunching();
                frame = PhoneApplicationFrame.Current;
                using (Stream manifest = app.GetType().Assembly.GetManifestResourceStream("WMAppManifest.xml"))
                {
                    XElement task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                    frame.Navigate(new Uri((string)task.Attribute("NavigationPage"), UriKind.Relative));
                }
            });
            Settle();
            PrintScreen();
        }

        /// <summary>Carries out the commands, one a line; their end closes the app.</summary>
        public void Run(TextReader commands)
        {
            Execute(commands);
            Close();
        }

        /// <summary>Carries out the commands given; a message box that asks takes the next of them as its answer.</summary>
        public void Do(params string[] commands)
        {
            Execute(new StringReader(string.Join("\n", commands)));
        }

        void Execute(TextReader commands)
        {
            input = commands;
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length > 0) Command(line.Trim());
            }
        }

        void Command(string line)
        {
            output.WriteLine("> " + line);
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string name = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            if (inBackground && words[0] != "activate" && words[0] != "wait" && words[0] != "quit")
            {
                output.WriteLine("The app is in the background: activate it first.");
                return;
            }
            try
            {
                switch (words[0])
                {
                    case "tap": Tap(name); break;
                    case "pick": Pick(name, int.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "type": TypeText(name, rest); break;
                    case "key": PressKey(name, (Key)Enum.Parse(typeof(Key), rest, true)); break;
                    case "back": Guard(Back); break;
                    case "wait": Wait(double.Parse(name, CultureInfo.InvariantCulture)); break;
                    case "ok": case "cancel": output.WriteLine("No message box is asking."); break;
                    case "deactivate": Deactivate(); break;
                    case "activate": Activate(); break;
                    case "quit": Close(); return;
                    default: throw new FormatException();
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                output.WriteLine("Commands: tap NAME, pick NAME N, type NAME TEXT, key NAME Enter|Back, back, wait SECONDS, ok, cancel, deactivate, activate, quit");
                return;
            }
            Settle();
            PrintScreen();
        }

        /// <summary>The named element of the current page, when it is visible and enabled.</summary>
        T Target<T>(string name) where T : UIElement
        {
            var element = Page?.FindName(name) as T;
            if (element == null)
            {
                output.WriteLine("No such element here: " + name);
                return null;
            }
            if (!Elements(Page, true).Contains(element) || element is Control control && !control.IsEnabled)
            {
                output.WriteLine(name + " is disabled or hidden: nothing happens.");
                return null;
            }
            return element;
        }

        void Tap(string name)
        {
            UIElement element = Target<UIElement>(name);
            if (element == null) return;
            Guard(() =>
            {
                // A tapped CheckBox only flips IsChecked in this stub and raises no event, unlike
                // Silverlight, where a tap also raises Click and Checked or Unchecked.
                if (element is Button button) button.RaiseClick();
                else if (element is CheckBox checkBox) checkBox.IsChecked = checkBox.IsChecked != true;
                else element.RaiseMouseLeftButtonDown();
            });
        }

        void Pick(string name, int index)
        {
            Control element = Target<Control>(name);
            Guard(() =>
            {
                if (element is ListPicker picker && index >= 0 && index < picker.Items.Count) picker.SelectedIndex = index;
                else if (element is AutoCompleteBox box && index >= 0 && index < box.Suggestions.Count) box.Text = box.Suggestions[index];
                else if (element != null) output.WriteLine(name + " has no item " + index);
            });
        }

        void TypeText(string name, string text)
        {
            AutoCompleteBox box = Target<AutoCompleteBox>(name);
            if (box == null) return;
            box.Text += text;
            Guard(() => box.RaiseKey(Key.Unknown));
        }

        void PressKey(string name, Key pressed)
        {
            AutoCompleteBox box = Target<AutoCompleteBox>(name);
            if (box == null) return;
            if (pressed == Key.Back && box.Text.Length > 0) box.Text = box.Text.Substring(0, box.Text.Length - 1);
            Guard(() => box.RaiseKey(pressed));
        }

        void Back()
        {
            var args = new CancelEventArgs();
            Page.OnBackKeyPress(args);
            if (!args.Cancel) frame.GoBack();
        }

        void Wait(double seconds)
        {
            // Work scheduled for later, such as a storyboard's end or a timer tick, runs in this
            // stub only as a wait carries the dispatcher's clock past it, whereas on a phone it
            // runs as real time passes.
            TimeSpan until = Dispatcher.Current.Now + TimeSpan.FromSeconds(seconds);
            Action due;
            while (!Closed && (due = Dispatcher.Current.NextDue(until)) != null)
            {
                Guard(due);
                Settle();
            }
            Dispatcher.Current.Now = until;
        }

        /// <summary>The Start button: the page is left, Deactivated is raised and the app is tombstoned.</summary>
        void Deactivate()
        {
            // Only OnNavigatingFrom reaches the page here; on a phone, leaving for the Start
            // screen also calls the page's OnNavigatedFrom before Deactivated is raised.
            Guard(() => Page.OnNavigatingFrom(new NavigatingCancelEventArgs(new Uri("app://external/"))));
            Guard(() => PhoneApplicationService.Current.RaiseDeactivated());
            inBackground = !Closed;
        }

        /// <summary>Back to the app: Activated is raised and the page that was current is made anew from its URI.</summary>
        void Activate()
        {
            if (!inBackground)
            {
                output.WriteLine("The app is not in the background.");
                return;
            }
            inBackground = false;
            Guard(() =>
            {
                // This stub keeps the same App object and its static fields and only builds the
                // page anew, whereas a tombstoned app on a phone is started in a new process, with
                // statics reset, before Activated is raised.
                PhoneApplicationService.Current.RaiseActivated();
                Uri source = Page.Uri;
                frame.Show((PhoneApplicationPage)Activator.CreateInstance(XamlLoader.ClassOf(source)), source);
            });
        }

        internal void Close()
        {
            if (Closed) return;
            Closed = true;
            try
            {
                // Here the end of the commands raises Closing; on a phone Closing is raised only
                // when Back leaves the app's first page, while leaving with Start gives
                // Deactivated.
                PhoneApplicationService.Current?.RaiseClosing();
            }
            catch (Exception e)
            {
                output.WriteLine("Closing failed: " + e.Message);
            }
            output.WriteLine("The app has closed.");
        }

        /// <summary>Runs the queued work and the navigation requests until none is left.</summary>
        void Settle()
        {
            while (!Closed)
            {
                Action next = Dispatcher.Current.NextQueued();
                if (next == null && frame?.Pending != null)
                {
                    next = frame.Pending;
                    frame.Pending = null;
                }
                if (next == null) return;
                Guard(next);
            }
        }

        /// <summary>An exception out of the app's code goes to UnhandledException; left unhandled, the app closes.</summary>
        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                if (app != null && app.RaiseUnhandledException(e)) return;
                Crash = e;
                output.WriteLine("Unhandled exception: " + e);
                Close();
            }
        }

        internal MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button)
        {
            output.WriteLine("+-- " + caption);
            output.WriteLine("| " + text.Replace("\n", "\n| "));
            // An OK-only box returns OK at once in this stub, whereas MessageBox.Show on a phone
            // waits until the player dismisses it.
            if (button == MessageBoxButton.OK)
            {
                output.WriteLine("+-- [ok]");
                return MessageBoxResult.OK;
            }
            output.WriteLine("+-- [ok] [cancel]: answer ok or cancel");
            string answer;
            while ((answer = input?.ReadLine()) != null)
            {
                output.WriteLine("> " + answer.Trim());
                if (answer.Trim() == "ok") return MessageBoxResult.OK;
                if (answer.Trim() == "cancel") return MessageBoxResult.Cancel;
            }
            return MessageBoxResult.Cancel;
        }

        /// <summary>A task's Show: the phone would open another app; here it says which, with the fields that were set.</summary>
        internal void Open(object task)
        {
            // The app stays active in this stub after a task's Show, whereas on a phone opening
            // another app deactivates the calling app.
            IEnumerable<string> fields = task.GetType().GetProperties().Select(p => p.Name + ": " + (p.GetValue(task) ?? "(none)"));
            output.WriteLine(">> The phone opens " + task.GetType().Name + " " + string.Join(", ", fields));
        }

        void PrintScreen()
        {
            if (Closed || Page == null) return;
            if (inBackground)
            {
                output.WriteLine("(the app is in the background)");
                return;
            }
            output.WriteLine("== " + Page.GetType().Name + " ==");
            foreach (UIElement element in Elements(Page, true))
            {
                string shown = Describe(element);
                if (!string.IsNullOrEmpty(shown)) output.WriteLine("  " + shown.Replace("\n", "\n  "));
            }
            // No sound here: the speaker's song is printed instead.
            if (MediaPlayer.State == MediaState.Playing && MediaPlayer.Song != null) output.WriteLine("  (the speaker plays " + MediaPlayer.Song.Name + ")");
        }

        static string Describe(UIElement element)
        {
            string name = (element as FrameworkElement)?.Name;
            string disabled = element is Control control && !control.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case TextBlock text: return text.Text;
                case Button button:
                    bool accent = button.Background is SolidColorBrush brush && brush.Color.Equals(Application.Current.Resources["PhoneAccentColor"]);
                    return "[" + name + (button.Content is string content ? ": " + content : "") + "]" + disabled + (accent ? " (highlighted)" : "");
                case CheckBox box: return "[" + (box.IsChecked == true ? "x" : " ") + "] " + name + ": " + box.Content + disabled;
                case ListPicker picker:
                    return name + ": " + string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? "<" + item + ">" : item.ToString())) + disabled;
                case AutoCompleteBox box:
                    return name + ": \"" + box.Text + "\"" + disabled + (box.Suggestions.Count > 0 ? "  suggestions: " + string.Join(" | ", box.Suggestions) : "");
                case Image image: return "(image " + image.Source + ")";
                case Ellipse ellipse: return "(" + name + ")";
                case Microsoft.Advertising.Mobile.UI.AdControl ad: return "(ad: pubCenter)";
                case AdDuplex.AdControl ad: return "(ad: AdDuplex)";
            }
            return null;
        }

        /// <summary>The element and those within it, in order; visibleOnly leaves out what is collapsed or transparent.</summary>
        internal static IEnumerable<UIElement> Elements(UIElement element, bool visibleOnly)
        {
            if (visibleOnly && (element.Visibility == Visibility.Collapsed || element.Opacity <= 0)) yield break;
            yield return element;
            IEnumerable<UIElement> children = element is Panel panel ? panel.Children.ToList()
                : element is ContentControl control && control.Content is UIElement content ? new[] { content }
                : Enumerable.Empty<UIElement>();
            foreach (UIElement child in children)
            {
                foreach (UIElement inner in Elements(child, visibleOnly)) yield return inner;
            }
        }
    }
}
