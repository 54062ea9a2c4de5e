/*
 * Imitates one launch of the app on a Device and lets tests command it. The constructor resets the
 * app's static singletons by reflection and sets the licence, then starts the app and keeps what
 * the launch printed. Do cuts only the newest output from one StringBuilder that grows for the
 * whole launch. Find, Answer and Wrong read controls on the current page, and Music builds
 * throwaway library folders. Parallel tests are disabled because every test shares these statics,
 * the isolated store and MediaPlayer.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework.Media;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicGameTest.Tests
{
    /// <summary>A launch of the paid app on the stand-in's device. Each test starts from a clean store.</summary>
    public class Phone
    {
        public static readonly string[] AnswerButtons = { "songAbutton", "songBbutton", "songCbutton", "songDbutton" };
        readonly StringBuilder output = new StringBuilder();
        public Device Device { get; }
        /// <summary>What the phone printed while the app started.</summary>
        public string Started { get; }

        public Phone(string music, bool paid = false, bool playing = false)
        {
            // A launch is a new process on the phone: the app's statics start over.
            GameSettings.backToStart = false;
            GameSettings.showedWarnings = false;
            // Nulls the private singletons so the next access rebuilds them from the store and the
            // new folder. A renamed field would make GetField return null and SetValue throw.
            typeof(GameSettings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(MusicPresenter).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(StatManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LicenseInformation.Paid = paid;
            Device = new Device(music, new StringWriter(output), playing);
            Device.Start(() => new Name_My_Tune_Paid.App());
            Started = output.ToString();
        }

        /// <summary>Carries out the commands and returns what the phone printed meanwhile.</summary>
        public string Do(params string[] commands)
        {
            // The builder keeps growing across commands. Its length before the call marks where
            // this call's text begins.
            int start = output.Length;
            Device.Do(commands);
            // Fails the test if the commands crashed the app, even when the screen text looks
            // right.
            Assert.Null(Device.Crash);
            return output.ToString(start, output.Length - start);
        }

        public T Find<T>(string name) { return (T)Device.Page.FindName(name); }

        public static string Playing { get { return MediaPlayer.Song.Name; } }

        /// <summary>
        /// Answer is the button that shows the playing song and Wrong is the first one that
        /// doesn't. First throws if no button matches.
        /// </summary>
        public string Answer { get { return AnswerButtons.First(name => (string)Find<Button>(name).Content == Playing); } }
        public string Wrong { get { return AnswerButtons.First(name => (string)Find<Button>(name).Content != Playing); } }

        public void Navigate(string page)
        {
            Device.Page.NavigationService.Navigate(new Uri("/Name My Tune Shared;component/" + page, UriKind.Relative));
        }

        public static void CleanStore()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames()) store.DeleteFile(file);
            }
        }

        /// <summary>A music folder of "Song 01"... and playlists of the last songs.</summary>
        public static string Music(int songs, params (string Name, int Songs)[] playlists)
        {
            // A fresh GUID folder per call keeps tests apart, while one test can still launch
            // several times on the same folder.
            string folder = Path.Combine(Path.GetTempPath(), "music-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 1; i <= songs; i++) File.WriteAllText(Path.Combine(folder, $"Song {i:00}.mp3"), "");
            foreach (var playlist in playlists)
            {
                // Each playlist holds the last songs: Range(songs - n + 1, n) with 20 songs and n
                // = 10 lists Song 11 to Song 20.
                File.WriteAllLines(Path.Combine(folder, playlist.Name + ".m3u"),
                    new[] { "#EXTM3U" }.Concat(Enumerable.Range(songs - playlist.Songs + 1, playlist.Songs).Select(i => $"Song {i:00}.mp3")));
            }
            return folder;
        }
    }
}
