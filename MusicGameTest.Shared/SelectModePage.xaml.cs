/*
 * Lets the player pick the multiple-choice or typed-entry game mode and turn rounds on or off,
 * always playing an exit animation before leaving. Each mode button and the back key store a
 * destination in nextPage and then start SelectModeOut. When that animation completes, the rounds
 * checkbox is saved into GameSettings and the page navigates, with a null destination meaning go
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Advertising.Mobile.UI;


namespace MusicGameTest
{
    public partial class SelectModePage : PhoneApplicationPage
    {
        /// <summary>
        /// Destination read by SelectModeOut_Completed; null means go back rather than navigate
        /// forward.
        /// </summary>
        String nextPage = "";

        public SelectModePage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The picker only holds an upgrade prompt; clearing first keeps a repeated Loaded
            // event from adding it twice.
            this.playlistPicker.Items.Clear();
            this.playlistPicker.Items.Add("Upgrade to filter by playlist");
        }

        void SelectModeOut_Completed(object sender, EventArgs e)
        {
            // A null IsChecked is saved as false.
            GameSettings.getInstance().RoundsEnabled = this.enableRoundsCheckBox.IsChecked.HasValue && this.enableRoundsCheckBox.IsChecked.Value;
            // go to the game
            if (this.nextPage == null)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                this.NavigationService.Navigate(new Uri(this.nextPage, UriKind.Relative));
            }

        }

        private void multipleChoiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Deleting the saved game and clearing backToStart makes the chosen mode start fresh
            // instead of resuming or going straight back.
            SaveGameState.deleteSavedGame();
            GameSettings.backToStart = false;
            this.nextPage = "/Name My Tune Shared;component/MultipleChoiceMode.xaml";
            SelectModeOut.Begin();
        }

        private void keyEntryButton_Click(object sender, RoutedEventArgs e)
        {
            SaveGameState.deleteSavedGame();
            GameSettings.backToStart = false;
            this.nextPage = "/Name My Tune Shared;component/SongEntryMode.xaml";
            SelectModeOut.Begin();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the default back lets the exit animation play first; the null destination
            // makes its completion call GoBack.
            nextPage = null; 
            SelectModeOut.Begin();
            e.Cancel = true;
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            SelectModeIn.Begin();

            // Each arrival reloads the checkbox from the stored setting.
            this.enableRoundsCheckBox.IsChecked = GameSettings.getInstance().RoundsEnabled;

        }

        private void ellipse1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tapping the playlist area offers the upgrade; only OK goes to the marketplace.
            MessageBoxResult result = MessageBox.Show(
                    "In the paid version of Name My Tune you can set up filters so the game only plays the songs you want.\n\nChoose OK to go to the Marketplace and upgrade.",
                    "Upgrade and Unlock Playlist Filters",
                    MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                Home.GoToMarketplace();
            }

        }

    }
}
