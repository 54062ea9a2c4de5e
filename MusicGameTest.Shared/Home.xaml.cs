/*
 * Runs the start screen: it adapts the layout for free or paid builds, shows one-time library and
 * upgrade notices on load, and sends each menu button to another page. Every button handler stores
 * a relative URI in pageToNavigateTo and then starts the HomeOut storyboard, and HomeOut_Completed
 * navigates to that URI, so the field must be set before the animation begins. Each arrival on the
 * page clears GameSettings.backToStart, enables Resume only when a saved game exists, and plays
 * HomeIn.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Diagnostics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Advertising.Mobile.UI;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;





namespace MusicGameTest
{
    public partial class Home : PhoneApplicationPage
    {
        /// <summary>
        /// Target chosen by the last button tapped. It stays empty until a handler sets it, and
        /// HomeOut_Completed reads it.
        /// </summary>
        string pageToNavigateTo = "";



        // Constructor
        public Home()
        {
            InitializeComponent();

            AdjustLayout();
        }


        /// <summary>
        /// Free builds enable the upgrade button. Paid builds leave it as declared and give the
        /// four menu buttons a right margin of -28.
        /// </summary>
        private void AdjustLayout()
        {
            if (GameSettings.FreeVersion)
            {
                upgradeButton.IsEnabled = true;
                upgradeButton.Opacity = 100;
            }
            else
            {
                resumeButton.Margin = new Thickness(0, 10, -28, 0);
                playGameButton.Margin = new Thickness(0, 10, -28, 0);
                statsButton.Margin = new Thickness(0, 10, -28, 0);
                aboutButton.Margin = new Thickness(0, 10, -28, 0);
            }

        }


        /// <summary>
        /// Navigation waits until the exit animation has finished. If two buttons are tapped in
        /// quick succession, the target set last is the one used.
        /// </summary>
        private void HomeOut_Completed(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri(pageToNavigateTo, UriKind.Relative));
        }

        private void resumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Resume is enabled only when gameIsSaved() reports a save, so a saved state is
            // expected here. Any mode other than MULTIPLE_CHOICE goes to the song-entry page.
            MyGameState state = SaveGameState.loadGame();
            if (state.DifficultyMode == Difficulty.MULTIPLE_CHOICE)
            {
                pageToNavigateTo = "/Name My Tune Shared;component/MultipleChoiceMode.xaml";
            }
            else
            {
                pageToNavigateTo = "/Name My Tune Shared;component/SongEntryMode.xaml";
            }

            HomeOut.Begin();
        }

        private void playGameButton_Click(object sender, RoutedEventArgs e)
        {
            if (GameSettings.FreeVersion)
            {
                pageToNavigateTo = "/Name My Tune Shared;component/SelectModePage.xaml";
            }
            else
            {
                // The paid select-mode page lives in another assembly, hence the different
                // component prefix.
                pageToNavigateTo = "/Name My Tune Paid;component/SelectModePagePaid.xaml";
            }
            HomeOut.Begin();
        }

        private void statsButton_Click(object sender, RoutedEventArgs e)
        {
            pageToNavigateTo = "/Name My Tune Shared;component/StatsPage.xaml";
            HomeOut.Begin();
        }

        private void aboutButton_Click(object sender, RoutedEventArgs e)
        {
            pageToNavigateTo = "/Name My Tune Shared;component/AboutPage.xaml";
            HomeOut.Begin();
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // RoundCompletedPage raises this flag before going back. Clearing it on every arrival
            // stops it carrying into the next game.
            GameSettings.backToStart = false;
            // This is checked again on every arrival, so after RoundCompletedPage deletes the
            // save, Resume comes back disabled.
            resumeButton.IsEnabled = SaveGameState.gameIsSaved();
            HomeIn.Begin();
        }


        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Navigation toward the round-completed page skips base.OnNavigatingFrom. Every other
            // destination runs it.
            if (e.Uri.OriginalString.Contains("RoundCompleted"))
            {
                return;
            }
            base.OnNavigatingFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            // showedWarnings is static and is set at the end of this block, so these checks run on
            // the first load in a process, not on every return to Home.
            if (!GameSettings.showedWarnings)
            {
                if (MediaPlayer.State == MediaState.Playing)
                {
                    MessageBox.Show("This game makes use of your phone's music collection and will stop the song you are currently playing when you begin a new game.", "Music playing", MessageBoxButton.OK);
                }

                MusicPresenter mp = new MusicPresenter();
                // Fewer than minSongsToPlay songs blocks play, while anything from that up to 19
                // only shows a notice. For example, 15 songs with the default of 10 gives the "Not
                // much music" message.
                if (mp.AllSongs.Count < GameSettings.minSongsToPlay)
                {
                    MessageBox.Show("This game requires your music library to have at least 10 songs. Add some songs to your phone in Zune before playing.", "Not enough music", MessageBoxButton.OK);
                    // With a debugger attached the page is not left, so play stays reachable.
                    if (!Debugger.IsAttached)
                    {
                        NavigationService.GoBack();
                    }
                    
                }
                else if (mp.AllSongs.Count < 20)
                {
                    MessageBox.Show("It looks like you don't have many songs in your music library. This game challenges you to guess songs from your music library, and the more songs you have, the more fun it will be. You can still play, but we recommend adding more music in Zune for a better experience.", "Not much music", MessageBoxButton.OK);
                }


                if (GameSettings.FreeVersion)
                {
                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string myFile = "updateNotificationCount.dat";
                        // The counter is stored as an XML-serialized int, and a missing file
                        // counts as 0.
                        int myCount = 0;
                        if (isf.FileExists(myFile))
                        {
                            using (IsolatedStorageFileStream stream = isf.OpenFile(myFile, FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer reader = new XmlSerializer(myCount.GetType());
                                myCount = (int)reader.Deserialize(stream);
                            }
                        }

                        // The post-increment tests the old value and saves the new one. A stored 0
                        // shows the prompt and saves 1, then 1 and 2 stay silent, and 3 shows it
                        // again.
                        if ((myCount++ % 3) == 0)
                        {
                            MessageBox.Show("Thank you for playing Name My Tune!\n\nLike the game? Upgrade to Pro to remove ads and filter songs using your own playlists!\n\nTo upgrade, just tap the Upgrade button below.","Upgrade and Get More Features!", MessageBoxButton.OK);
                        }

                        // CreateFile replaces the earlier file, so the count is written back
                        // whether or not the prompt was shown.
                        using (IsolatedStorageFileStream stream = isf.CreateFile(myFile))
                        {
                            XmlSerializer writer = new XmlSerializer(myCount.GetType());
                            writer.Serialize(stream, myCount);
                        }
                    }
                }

                GameSettings.showedWarnings = true;
            }
        }

        private void upgradeButton_Click(object sender, RoutedEventArgs e)
        {
            GoToMarketplace();
        }

        /// <summary>
        /// Being public and static, this needs no Home instance. It opens the store detail page for
        /// an application, with ContentIdentifier chosen by whether the current license is a trial.
        /// </summary>
        public static void GoToMarketplace()
        {
            Microsoft.Phone.Tasks.MarketplaceDetailTask marketPlaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
            Microsoft.Phone.Marketplace.LicenseInformation licenseInformation = new Microsoft.Phone.Marketplace.LicenseInformation();

            if (licenseInformation.IsTrial())
            {
                marketPlaceDetailTask.ContentIdentifier = null;
            }
            else
            {
                marketPlaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
            }

            marketPlaceDetailTask.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
            marketPlaceDetailTask.Show();
        }
    }
    
}
