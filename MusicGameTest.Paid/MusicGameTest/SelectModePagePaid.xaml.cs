/*
 * Lets the player pick a game mode, a playlist filter and whether rounds are on, then leaves the
 * page with an exit animation. A mode button removes any saved game, stores the target page in
 * nextPage, applies the playlist choice and starts SelectModeOut. When that animation completes,
 * the checkbox is copied to GameSettings and the page goes to nextPage, or back when nextPage is
 * null. The back key sets nextPage to null and cancels the default navigation, so the animation
 * always runs first. On load the picker is filled with "All songs" at index 0 followed by the
 * media library's playlist names.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;

namespace MusicGameTest
{
    public partial class SelectModePagePaid : PhoneApplicationPage
    {
        /// <summary>
        /// Target page URI chosen by a mode button; null, set only by the back key, means go back
        /// instead of forward.
        /// </summary>
        String nextPage = "";
        public SelectModePagePaid()
        {
            InitializeComponent();
            this.SelectModeOut.Completed += new EventHandler(SelectModeOut_Completed);
            this.enableRoundsCheckBox.IsChecked = GameSettings.getInstance().RoundsEnabled;

        }

        private void SelectModeOut_Completed(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, so both null and false store RoundsEnabled as false.
            if (enableRoundsCheckBox.IsChecked.HasValue && enableRoundsCheckBox.IsChecked.Value)
            { GameSettings.getInstance().RoundsEnabled = true; }
            else GameSettings.getInstance().RoundsEnabled = false;
            if (nextPage == null)
            {
                this.NavigationService.GoBack();
            }
            else this.NavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
        }

        private void multipleChoiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Each mode choice starts a new game, so any saved game is removed before leaving.
            SaveGameState.deleteSavedGame();
            GameSettings.backToStart = false;
            nextPage = "/Name My Tune Shared;component/MultipleChoiceMode.xaml";
            // The filter is applied before the animation starts, so the song list is already
            // filtered when the mode page opens.
            applyPlaylist();
            SelectModeOut.Begin();
        }

        private void keyEntryButtonButton_Click(object sender, RoutedEventArgs e)
        {
            SaveGameState.deleteSavedGame();
            GameSettings.backToStart = false;
            nextPage = "/Name My Tune Shared;component/SongEntryMode.xaml";
            applyPlaylist();
            SelectModeOut.Begin(); 
            
        }

        /// <summary>
        /// Index 0 is the "All songs" entry added on load. Another selection filters the songs by
        /// that playlist name and writes the name as XML to the filter file, replacing its
        /// contents. Index 0 reloads all songs and deletes the file, so no filter is found later.
        /// </summary>
        private void applyPlaylist()
        {
            String playlistFilterFilename = GameSettings.playlistFilterFile;
            if (playlistPicker.SelectedIndex != 0)
            {
                String selectedPlaylist = (String)playlistPicker.SelectedItem;
                //save/change playlist
                MusicPresenter.Current.FilterAllSongsByPlaylist(selectedPlaylist);
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var fileStream = isolatedStorage.CreateFile(playlistFilterFilename))
                    {
                        var serializer = new XmlSerializer(selectedPlaylist.GetType());
                        serializer.Serialize(fileStream, selectedPlaylist);
                    }
                }
            }
            else
            {
                //clear playlist
                MusicPresenter.Current.RefreshAllSongs();
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(playlistFilterFilename)) isolatedStorage.DeleteFile(playlistFilterFilename);
                }
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            nextPage = null;
            SelectModeOut.Begin();
            // Cancelling stops the default back navigation; GoBack happens in
            // SelectModeOut_Completed once the animation ends.
            e.Cancel = true;
            GameSettings.getInstance().RoundsEnabled = enableRoundsCheckBox.IsChecked.Value;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            SelectModeIn.Begin();
            // Re-read on every arrival so the checkbox shows the current setting when the user
            // returns to this page.
            this.enableRoundsCheckBox.IsChecked = GameSettings.getInstance().RoundsEnabled;
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            // Clearing first keeps repeated Loaded events from adding the entries twice, and keeps
            // "All songs" at index 0 as the other handlers expect.
            playlistPicker.Items.Clear();
            playlistPicker.Items.Add("All songs");
            foreach(var pl in library.Playlists)
            {
                playlistPicker.Items.Add(pl.Name);
            }
        }

        private void playlistPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 (all songs) and -1 (nothing selected) need no song-count check.
            if (playlistPicker.SelectedIndex <= 0) return;
            String playlistName = (String)playlistPicker.SelectedItem;
            MediaLibrary library = new MediaLibrary();
            // If several playlists share the name, the first match is checked.
            var playlist = library.Playlists.Where(x => x.Name == playlistName).ToList()[0];
            if (playlist.Songs.Count < GameSettings.minSongsToPlay)
            {
                MessageBox.Show("The playlist \"" + playlistName + "\" has to have at least " + GameSettings.minSongsToPlay + " songs to be used as a filter. Add more songs to this playlist in Zune, or select another playlist.", "Not enough songs", MessageBoxButton.OK);
                // Setting index 0 raises this handler again, and it then returns at the first
                // check.
                playlistPicker.SelectedIndex = 0;
            }

        }

        private void ellipse1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("You can set up filters so the game only plays the songs you want.\n\n"+"Filters are created with playlists in Zune. \n\nYou can make new playlists in Zune on your PC. From there, you can manually add songs to a playlist, or make a new Autoplaylist to automatically add all songs by a particular artist, group of artists, genre, etc.","Playlist Filters", MessageBoxButton.OK);
        }

    }
}
