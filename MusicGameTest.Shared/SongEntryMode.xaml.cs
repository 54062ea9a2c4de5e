/*
 * Runs the typed-answer guessing game: a random song from the library plays while its score drains
 * over time, and the player types the title into an autocomplete box. pickNewSong starts each song
 * and the score timer. Timeouts, give-ups and submits end in doWin or doLose, which record stats
 * and start newSongTimer, whose tick calls pickNewSong again; the gettingNewSong flag guards that
 * two-second gap. With rounds enabled, songsLeft counts down and reaching zero calls doRoundOver,
 * which opens the results page. Leaving mid-game saves a snapshot that Loaded restores through
 * loadGame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Shell;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Advertising;

namespace MusicGameTest
{
    public partial class SongEntryMode : PhoneApplicationPage
    {
        #region Members

        # region advertisement members

        /// <summary>
        /// Both ad controls sit in grid row 1, and the ad events below switch which one is visible.
        /// </summary>
        AdControl pubcenterAd;
        AdDuplex.AdControl duplexAd;

        # endregion

        // for choosing which song to play
        Random r;
        /// <summary>
        /// Destination read by SongEntryOut_Completed; null means go back.
        /// </summary>
        String nextPage = "";

        // cumulative score
        double cumulativeScore;

        // song score
        double currentScore; 

        // game mode
        Difficulty difficulty = Difficulty.KEY_ENTRY;

        // score mechanics
        double maxScore = StatManager.maxScore;
        /// <summary>
        /// Replaced in the constructor by MaxKeyEntryLength before scoreDecrement is derived from
        /// it.
        /// </summary>
        double maxSeconds = 30;
        float scoreRectMaxWidth = 456;
        /// <summary>
        /// Multiplier applied to the current song score on each wrong answer.
        /// </summary>
        double scorePenalty = 0.75;
        double scoreDecrement;

        // stopwatch for score
        DispatcherTimer scoreTimer;

        // song the user has to guess
        Song answerSong;

        // delay before a new song is chosen
        DispatcherTimer newSongTimer;

        // whether we're getting a new song
        bool gettingNewSong = false;

        // for multiple rounds
        int songsLeft = 0;

        // for going back
        bool gameIsOver = false;

        # region end-of-game calculations

        /// <summary>
        /// These totals go into the results page query in doRoundOver and are persisted by
        /// saveGame.
        /// </summary>
        string bestSong = "";
        double bestSongScore = 0;
        int firstTryCount = 0;
        double totalCumulativeTime = 0;

        # endregion

        // delay before starting the next song
        double songDelaySeconds = 2;

        // first try worth full marks
        bool firstTry = true;

        // when backing from settings page
        bool localBackToStart = false;

        // no duplicate songs
        List<Song> previousAnswers;

        #endregion

        public SongEntryMode()
        {
            InitializeComponent();
            SongEntryOut.Completed += new EventHandler(SongEntryOut_Completed);

            r= new Random();
            this.maxSeconds = GameSettings.getInstance().MaxKeyEntryLength;

            # region (Score timer stuff)

            scoreTimer = new DispatcherTimer();
            // 330000 ticks of 100 ns is 0.033 s, so the score updates about 30 times a second.
            scoreTimer.Interval = new TimeSpan(330000);
            scoreTimer.Tick += this.scoreTimer_Tick;

            // Per-tick loss that empties a full score in maxSeconds: with 30 seconds, each 0.033 s
            // tick removes 0.0011 of maxScore, and the roughly 909 ticks in 30 s remove all of it.
            scoreDecrement = scoreTimer.Interval.TotalSeconds/maxSeconds * maxScore;

            #endregion

            # region (text box stuff

            // Every title in the library feeds the autocomplete suggestions, duplicates included.
            List<String> songNames = new List<string>();

            foreach (Song s in MusicPresenter.Current.AllSongs)
            {
                songNames.Add(s.Name);
            }
            this.songNameBox.ItemsSource = songNames;

            #endregion

            newSongTimer = new DispatcherTimer();
            newSongTimer.Interval = TimeSpan.FromSeconds(songDelaySeconds);
            newSongTimer.Tick += this.newSongTimer_Tick;

            // Without rounds, songsLeft stays 0 and is never checked, so play continues until the
            // player leaves.
            if (GameSettings.getInstance().RoundsEnabled)
            {
                this.songsLeft = GameSettings.getInstance().SongsPerRound;
            }
            // Before the first pick this reads Song 0 of N; pickNewSong decrements songsLeft and
            // rewrites it.
            this.writeRoundLength();

            this.InsertAdControl();

            previousAnswers = new List<Song>();
        }

        private void InsertAdControl()
        {
            // The free version adds two ad controls; otherwise the result text and give-up button
            // margins are moved to use the space.
            if (GameSettings.FreeVersion)
            {
                pubcenterAd = new AdControl()
                {
                    ApplicationId = "YOUR_PUBCENTER_APPLICATION_ID",
                    AdUnitId = "YOUR_PUBCENTER_AD_UNIT_ID",
                    Height = 80,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                    Width = 480
                };

                pubcenterAd.AdRefreshed += newAd_AdRefreshed;
                pubcenterAd.ErrorOccurred += newAd_ErrorOccurred;
                Grid.SetRow(pubcenterAd, 1);
                LayoutRoot.Children.Add(pubcenterAd);

                duplexAd = new AdDuplex.AdControl()
                {
                    AppId = "YOUR_ADDUPLEX_APP_ID",
                    Height = 80,
                    Width = 480,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                    Visibility = System.Windows.Visibility.Collapsed
                };

                Grid.SetRow(duplexAd, 1);
                LayoutRoot.Children.Add(duplexAd);

            }
            else
            {
                resultText.Margin = new System.Windows.Thickness(0, 150, 0, 0);
                giveupButton.Margin = new System.Windows.Thickness(0, -250, -28, 0);
            }
        }

        void newAd_ErrorOccurred(object sender, AdErrorEventArgs e)
        {
            // Dispatched to the UI thread, where the failed ad is hidden and the second control is
            // shown in its place.
            this.Dispatcher.BeginInvoke(() =>
            {
                pubcenterAd.Visibility = System.Windows.Visibility.Collapsed;
                duplexAd.Visibility = System.Windows.Visibility.Visible;
            });


        }

        void newAd_AdRefreshed(object sender, EventArgs e)
        {
            // A successful refresh switches back to the first control.
            pubcenterAd.Visibility = System.Windows.Visibility.Visible;
            duplexAd.Visibility = System.Windows.Visibility.Collapsed;
        }

        void SongEntryOut_Completed(object sender, EventArgs e)
        {
            // move back to the main screen
            if (this.nextPage == null)
            {
                this.NavigationService.GoBack();

            }
            else
            {
                this.NavigationService.Navigate(new Uri(this.nextPage, UriKind.Relative));
            }
        }

        void writeRoundLength()
        {
            if (GameSettings.getInstance().RoundsEnabled)
            {
                // Example: with 10 songs per round and songsLeft 7, this reads Song 3 of 10.
                this.songsLeftText.Text = "Song " + (GameSettings.getInstance().SongsPerRound - this.songsLeft) + " of " + GameSettings.getInstance().SongsPerRound;
            }
            else
            {
                this.songsLeftText.Text = "Round length: Infinite!";
            }
        }

        private void newSongTimer_Tick(object sender, EventArgs e)
        {
            // Stopping after one tick makes the timer a one-shot delay between songs.
            this.pickNewSong();
            this.newSongTimer.Stop();
        }

        private void scoreTimer_Tick(object sender, EventArgs e)
        {
            this.currentScore -= this.scoreDecrement;
            // Running out ends the song as a loss, and doLose records a score of 0.
            if (this.currentScore < 0)
            {
                this.currentScore = 0;
                this.scoreTimer.Stop();
                this.doLose();
            }
            else
            {
                this.songScoreBlock.Text = "Song score: " + (int)this.currentScore;
                // The bar shrinks in proportion to the remaining score, with scoreRectMaxWidth as
                // full width.
                this.scoreRectangle.Width = this.currentScore / StatManager.maxScore * this.scoreRectMaxWidth;
            }
        }

        private void doRoundOver()
        {
            // Setting gameIsOver makes OnNavigatingFrom save stats instead of a mid-game snapshot.
            StatManager.getInstance().statData.addRound(this.difficulty, (int) this.cumulativeScore, GameSettings.getInstance().RoundsEnabled);
            this.gameIsOver = true;
            // Averages divide by SongsPerRound: 7 first-try wins in a 10-song round give
            // percentCorrect 70.00. The best title is escaped because it goes into the query
            // string.
            this.nextPage = string.Format("/Name My Tune Shared;component/RoundCompletedPage.xaml?finalScore={0}&percentCorrect={1:0.00}&averageTime={2:0.00}&fastestSong={3}&fastestScore={4}", (int) this.cumulativeScore, (100.0 * this.firstTryCount/GameSettings.getInstance().SongsPerRound), totalCumulativeTime/GameSettings.getInstance().SongsPerRound, Uri.EscapeDataString(this.bestSong), (int) this.bestSongScore);
            SongEntryOut.Begin();

        }

        private void pickNewSong()
        {
            if (GameSettings.getInstance().RoundsEnabled)
            {
                // songsLeft is decremented before each pick, so it reaches 0 here only after the
                // round's last song has ended.
                if (this.songsLeft == 0)
                {
                    this.doRoundOver();
                    return;
                }
                this.songsLeft--;
                this.writeRoundLength();
            }

            this.answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];

            // Repeats are avoided only when the library has at least SongsPerRound distinct songs,
            // which ensures an unused song exists for the retry loop to find.
            if (GameSettings.getInstance().RoundsEnabled
                && MusicPresenter.Current.AllSongs.Distinct().Count() >= GameSettings.getInstance().SongsPerRound)
            {
                while (previousAnswers.Contains(answerSong))
                {
                    answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];
                }
            }
            previousAnswers.Add(this.answerSong);

            // Until some song scores above 0, the current song counts as best, so the results page
            // always gets a title.
            if (this.bestSongScore == 0)
            {
                this.bestSong = answerSong.Name;
            }

            MediaPlayer.Play(answerSong);
            this.spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
            // Each song starts at full score with first-try status, and the score timer started
            // below drains it.
            currentScore = maxScore;
            firstTry = true;

            this.submitButton.IsEnabled = true;
            this.giveupButton.IsEnabled = true;

            // Clearing the flag lets doWin and doLose act on the new song.
            this.gettingNewSong = false;

            this.songNameBox.Text = "";
            this.songNameBox.IsEnabled = true;
            this.resultText.Text = "";

            this.scoreTimer.Start();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            // Pausing also disables input and stops the score timer, so paused time costs nothing;
            // resuming reverses all of it.
            if (MediaPlayer.State == MediaState.Playing)
            {
                this.pauseImg.Opacity = 0;
                this.playImg.Opacity = 1;

                MediaPlayer.Pause();
                this.spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
                this.songNameBox.IsEnabled = false;
                this.giveupButton.IsEnabled = false;
                this.submitButton.IsEnabled = false;
                this.scoreTimer.Stop();
            }
            else if (MediaPlayer.State == MediaState.Paused)
            {
                this.pauseImg.Opacity = 1;
                this.playImg.Opacity = 0;

                MediaPlayer.Resume();
                this.spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
                this.songNameBox.IsEnabled = true;
                this.submitButton.IsEnabled = true;
                this.giveupButton.IsEnabled = true;
                this.scoreTimer.Start();
            }

        }

        private void doWin()
        {
            // Blocks scoring a second time during the delay before the next song.
            if (this.gettingNewSong == true)
            {
                return;
            }

            this.scoreTimer.Stop();
            this.cumulativeScore += currentScore;
            this.totalScoreBlock.Text = "Total score: " + (int)this.cumulativeScore;

            this.resultText.Text = "Correct!";
            // The play position at the moment of the win is recorded as the time taken.
            StatManager.getInstance().statData.addGame(difficulty, (int)currentScore, this.firstTry, MediaPlayer.PlayPosition.TotalSeconds);

            // With rounds on, doRoundOver records the round; with them off, the running total.
            if (!GameSettings.getInstance().RoundsEnabled)
            {
                StatManager.getInstance().statData.addRound(difficulty, (int)this.cumulativeScore, GameSettings.getInstance().RoundsEnabled);
            }

            // Strictly greater, so on a tie the earlier song stays best.
            if (this.currentScore > this.bestSongScore)
            {
                this.bestSong = this.answerSong.Name;
                this.bestSongScore = this.currentScore;
            }
            this.firstTryCount += (firstTry ? 1 : 0);
            this.totalCumulativeTime += MediaPlayer.PlayPosition.TotalSeconds;

            this.spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
            // Starting the delay together with setting gettingNewSong blocks further wins and
            // losses until pickNewSong runs.
            this.newSongTimer.Start();
            gettingNewSong = true;
        }

        private void doWrongAnswer()
        {
            // Each miss cuts the score by a quarter: 800 becomes 600, then 450.
            this.currentScore *= this.scorePenalty;
            firstTry = false;
            this.resultText.Text = "Try again";
            this.songNameBox.Text = "";
        }


        private void doLose()
        {
            // Ignored while a new song is pending, which also stops a give-up from counting twice.
            if (this.gettingNewSong == true)
            {
                return;
            }

            this.submitButton.IsEnabled = false;
            this.giveupButton.IsEnabled = false;
            // Focus moves to the box before it is disabled, and the correct title is then shown in
            // the result text.
            this.songNameBox.Focus();
            this.songNameBox.IsEnabled = false;
            this.resultText.Text = "";
            this.resultText.Text =  this.answerSong.Name;
            // A loss never counts as a first try, but its play time still adds to
            // totalCumulativeTime.
            StatManager.getInstance().statData.addGame(difficulty, (int)currentScore, false, MediaPlayer.PlayPosition.TotalSeconds);
            this.totalCumulativeTime += MediaPlayer.PlayPosition.TotalSeconds;
            this.spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
            this.newSongTimer.Start();
            gettingNewSong = true;
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

            base.OnNavigatingFrom(e);
            // When backToStart is set, this skips saving and the stop calls below.
            if (GameSettings.backToStart == true)
            {
                return;
            }

            // A finished round saves only statistics; otherwise the current game is stored so
            // Loaded can resume it.
            if (gameIsOver)
            {
                StatManager.getInstance().statData.saveData();
            }
            else
            {
                this.saveGame();
            }


            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Stop();
            }

            this.newSongTimer.Stop();
            this.scoreTimer.Stop();
        }

        private void button2_Click_1(object sender, RoutedEventArgs e)
        {
            this.doSubmit();
        }

        private void doSubmit() {
            // Empty input is ignored and carries no penalty.
            if (this.songNameBox.Text.Equals(""))
            {
                return;
            }

            // Case-insensitive ordinal match against the exact title.
            if (this.songNameBox.Text.Equals(this.answerSong.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.doWin();
            }
            else
            {
                this.doWrongAnswer();
            }
            
        }

        private bool loadGame()
        {
            MyGameState gs = SaveGameState.loadGame();
            if (gs != null)
            {
                this.songsLeft = gs.SongsLeft;
                this.cumulativeScore = gs.TotalScore;

                this.bestSong = gs.BestSong;
                this.bestSongScore = gs.BestSongScore;
                this.firstTryCount = gs.FirstTryCount;
                this.totalCumulativeTime = gs.TotalTime;

                // The save was made between songs, so only scores are restored and false tells
                // Loaded to pick a new song.
                if (gs.ChoosingNewSong)
                {
                    this.totalScoreBlock.Text = "Total score: " + (int) this.cumulativeScore;

                    return false;
                }

                this.answerSong = null;
                // The saved song is found by title, and the first match wins.
                foreach (Song s in MusicPresenter.Current.AllSongs)
                {
                    if (s.Name == gs.AnswerSong)
                    {
                        this.answerSong = s;
                        break;
                    }
                }

                // If no title matches, play resumes with a random song.
                if (this.answerSong == null)
                {
                    this.answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];
                }

                return true;
            }

            return false;
        }

        private void saveGame()
        {
            // ChoosingNewSong records whether the save happened during the delay between songs.
            SaveGameState.saveGame(new MyGameState()
            {
                DifficultyMode = this.difficulty,
                SongsLeft = this.songsLeft,
                AnswerSong = this.answerSong.Name,
                TotalScore = this.cumulativeScore,
                BestSong = this.bestSong,
                BestSongScore = this.bestSongScore,
                FirstTryCount = this.firstTryCount,
                TotalTime = this.totalCumulativeTime,
                ChoosingNewSong = this.gettingNewSong
            });
            GameSettings.saveSettings();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Set by OnNavigatedTo when the page is only passing back toward the start, so no song
            // is started.
            if (localBackToStart == true)
            {
                return;
            }

            // A restored song restarts at full score with first-try status; songsLeft keeps its
            // saved value, so nothing is decremented here.
            if (SaveGameState.gameIsSaved() && this.loadGame())
            {
                this.writeRoundLength();
                this.totalScoreBlock.Text = "Total score: " + (int)this.cumulativeScore;

                this.songNameBox.IsEnabled = true;

                MediaPlayer.Play(this.answerSong);
                this.spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
                currentScore = StatManager.maxScore;
                this.firstTry = true;
                this.scoreTimer.Start();
            
            }
            else
            {
                this.pickNewSong();
            }

            // On a light theme the play and pause icons are replaced by their dark images.
            if (!GameSettings.IsDarkTheme())
            {
                this.pauseImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/pauseDark.png", UriKind.RelativeOrAbsolute));
                this.playImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/playDark.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void songNameBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                // Enter submits the same way the submit button does.
                this.submitButton.Focus();
                this.doSubmit();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.Opacity = 1;
            // With backToStart set, the page hides itself and goes straight back without starting
            // its entrance animation.
            if (GameSettings.backToStart == true)
            {
                this.localBackToStart = true;
                this.Opacity = 0;
                this.NavigationService.GoBack();
            }
            else
            {
                SongEntryIn.Begin();
            }

        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Cancelling the default back lets the exit animation run; its completion then calls
            // GoBack, and OnNavigatingFrom saves the game.
            nextPage = null;
            SongEntryOut.Begin();
            e.Cancel = true;
        }

        private void giveupButton_Click(object sender, RoutedEventArgs e)
        {
            // Zeroing the score first makes doLose record 0 for this song.
            this.currentScore = 0;
            this.scoreTimer.Stop();
            this.doLose();
        }

        private void songNameBox_KeyDown(object sender, KeyEventArgs e)
        {
            // While the player deletes, suggestions are shown unfiltered; any other key brings
            // back prefix filtering.
            if (e.Key == Key.Back)
            {
                this.songNameBox.FilterMode = AutoCompleteFilterMode.None;
            }
            else
            {
                this.songNameBox.FilterMode = AutoCompleteFilterMode.StartsWith;
            }

        }
    }
}
