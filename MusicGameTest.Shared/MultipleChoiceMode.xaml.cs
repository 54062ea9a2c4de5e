/*
 * Runs a timed multiple-choice quiz: a random song from the music library plays while four buttons
 * offer its name and three decoys, and a score drains on a fast timer until the player taps the
 * right name or the score runs out. pickNewSong sets up each question, the tap handler and
 * scoreTimer_Tick end it through doWin or doLose, and newSongTimer waits before the next pick.
 * With rounds enabled, a countdown of songs leads to doRoundOver, which records the round and
 * moves to a results page once the out-animation ends. Leaving mid-game saves the question and
 * totals, and the Loaded handler restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Net.NetworkInformation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;
using System.Windows.Threading;

namespace MusicGameTest
{
    public partial class MultipleChoiceMode : PhoneApplicationPage
    {
        Random r;

        Difficulty difficulty;
        Song answerSong;
        List<Button> answerButtons;
        int answerIndex;

        double cumulativeScore;
        double currentScore;
        /// <summary>
        /// Overwritten in the constructor from the game settings; it is the time a full score takes
        /// to drain to zero.
        /// </summary>
        double maxSeconds = 10;
        /// <summary>
        /// Pause between one answer and the next question; newSongTimer fires once after it.
        /// </summary>
        double songDelaySeconds = 2;
        /// <summary>
        /// Width of scoreRectangle at full score; the bar shrinks in proportion to currentScore.
        /// </summary>
        float scoreRectMaxWidth = 456;
        /// <summary>
        /// Each wrong tap multiplies the song score by this, so 800 becomes 600, then 450.
        /// </summary>
        double scorePenalty = 0.75;
        double scoreDecrement;
        bool firstTry = true;
        DispatcherTimer scoreTimer;
        DispatcherTimer newSongTimer;
        /// <summary>
        /// Counts down from SongsPerRound; a pick that finds it already at zero ends the round
        /// instead of playing a song.
        /// </summary>
        int songsLeft;

        /// <summary>
        /// True from a win or loss until the next question starts; while it is set, taps are
        /// ignored and resuming playback leaves the score clock stopped.
        /// </summary>
        bool choosingNewSong;
        bool gameIsOver;
        string bestSong;
        double bestSongScore;
        int firstTryCount;
        double totalCumulativeTime;

        /// <summary>
        /// Set when this page is only passed through on the way back to the start, so the Loaded
        /// handler starts no game.
        /// </summary>
        bool localBackToStart;
        /// <summary>
        /// Songs already used as answers on this page, checked to avoid repeats within a round.
        /// </summary>
        List<Song> previousAnswers;

        Microsoft.Advertising.Mobile.UI.AdControl pubcenterAd;
        AdDuplex.AdControl duplexAd;

        public MultipleChoiceMode()
        {
            InitializeComponent();

            maxSeconds = GameSettings.getInstance().MaxMultChoiceLength;

            r = new Random();

            answerButtons = new List<Button>();
            answerButtons.Add(songAbutton);
            answerButtons.Add(songBbutton);
            answerButtons.Add(songCbutton);
            answerButtons.Add(songDbutton);

            scoreTimer = new DispatcherTimer();
            // 330000 ticks of 100 ns is 33 ms, so the score is redrawn about 30 times a second.
            scoreTimer.Interval = new TimeSpan(330000L);
            scoreTimer.Tick += new EventHandler(scoreTimer_Tick);
            // Amount removed on each tick so that a full score reaches zero after maxSeconds: with
            // maxSeconds 10, each tick removes 0.0033 of maxScore, about 303 ticks in all. This
            // must come after maxSeconds is read from the settings.
            scoreDecrement = scoreTimer.Interval.TotalSeconds / maxSeconds * StatManager.maxScore;

            newSongTimer = new DispatcherTimer();
            newSongTimer.Interval = TimeSpan.FromSeconds(songDelaySeconds);
            newSongTimer.Tick += new EventHandler(newSongTimer_Tick);

            if (GameSettings.getInstance().RoundsEnabled)
            {
                songsLeft = GameSettings.getInstance().SongsPerRound;
            }
            // Before the first pick this shows Song 0 of N; each pick decrements songsLeft first,
            // so the counter then reads 1 of N.
            writeRoundLength();

            MultOut.Completed += new EventHandler(MultOut_Completed);

            InsertAdControl();

            previousAnswers = new List<Song>();
        }

        private void InsertAdControl()
        {
            // The free version adds two banners in grid row 1, one of them as a hidden fallback;
            // otherwise there is no banner and the answer buttons' margins are changed instead.
            if (GameSettings.FreeVersion)
            {

                pubcenterAd = new Microsoft.Advertising.Mobile.UI.AdControl()
                {
                    ApplicationId = "YOUR_PUBCENTER_APPLICATION_ID",
                    AdUnitId = "YOUR_AD_UNIT_ID", // Ad identifier of 80 x 480 rectangle Ad unit
                    Height = 80,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                    Width = 480
                };
                pubcenterAd.AdRefreshed += new EventHandler(newAd_AdRefreshed);
                pubcenterAd.ErrorOccurred += new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(newAd_ErrorOccurred);

                pubcenterAd.CountryOrRegion = "UA";
                Grid.SetRow(pubcenterAd, 1);
                LayoutRoot.Children.Add(pubcenterAd);

                // ADDUPLEX
                duplexAd = new AdDuplex.AdControl
                {
                    AppId = "YOUR_ADDUPLEX_APP_ID",
                    Height = 80,
                    Width = 480,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                    Visibility = System.Windows.Visibility.Collapsed
                };
                // Starts collapsed and is shown only when the first banner reports an error.
                Grid.SetRow(duplexAd, 1);
                LayoutRoot.Children.Add(duplexAd);
            }
            else
            {
                // Resize the buttons
                songAbutton.Margin = new Thickness(-12, 15, 0, 0);
                songBbutton.Margin = new Thickness(-12, 15, 0, 0);
                songCbutton.Margin = new Thickness(-12, 15, 0, 0);
                songDbutton.Margin = new Thickness(-12, 15, 0, 0);
            }
        }

        // Ad error handler
        private void newAd_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            // The swap is queued on the page's dispatcher rather than done inside the handler.
            Dispatcher.BeginInvoke(() =>
                {
                    pubcenterAd.Visibility = System.Windows.Visibility.Collapsed;
                    duplexAd.Visibility = System.Windows.Visibility.Visible;
                });
        }

        // Ad Control stuff
        void newAd_AdRefreshed(object sender, EventArgs e)
        {
            // A successful refresh brings back the first banner and hides the fallback.
            pubcenterAd.Visibility = System.Windows.Visibility.Visible;
            duplexAd.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MultOut_Completed(object sender, EventArgs e)
        {
            // Annoying bug prevention crud
            if (nextPage == null)
            {
                // A null nextPage means the exit came from the back key; otherwise it holds the
                // results-page address set by doRoundOver.
                NavigationService.GoBack();
                return;
            }

            NavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            nextPage = null;
            // Cancelling the default back navigation keeps the page visible while MultOut runs;
            // MultOut_Completed then goes back.
            e.Cancel = true;
            MultOut.Begin();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Opacity = 1;
            // While the app unwinds to its start page, this page hides itself and keeps going
            // back, and localBackToStart stops the Loaded handler from starting a song.
            if (GameSettings.backToStart)
            {
                localBackToStart = true;
                Opacity = 0;
                NavigationService.GoBack();
            }
            else
            {
                MultIn.Begin();
            }
        }

        void newSongTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer is stopped right after the pick, so one new question follows
            // each answer. The pick may end the round instead.
            choosingNewSong = false;
            pickNewSong();
            newSongTimer.Stop();
        }

        void scoreTimer_Tick(object sender, EventArgs e)
        {
            currentScore -= scoreDecrement;
            if (currentScore < 0)
            {
                // Falling below zero ends the question as a loss and stops the clock.
                scoreTimer.Stop();
                doLose();
            }

            scoreRectangle.Width = (currentScore / StatManager.maxScore) * scoreRectMaxWidth;
            songScoreBlock.Text = "Song score: " + (int)currentScore;
        }

        void doLose()
        {
            // A loss is recorded with a score of 0 and firstTry false; only the correct button
            // stays enabled, and it is highlighted in the accent colour.
            currentScore = 0;
            spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
            for (int i = 0; i < answerButtons.Count; i++)
            {
                if (i != answerIndex)
                {
                    answerButtons[i].IsEnabled = false;
                }
                else
                {
                    answerButtons[i].Background = new SolidColorBrush((Color)Resources["PhoneAccentColor"]);
                }
            }
            choosingNewSong = true;

            // The play position at the moment the question ends is its time taken, summed for the
            // round's average.
            totalCumulativeTime += MediaPlayer.PlayPosition.TotalSeconds;

            // Add stats
            StatManager.getInstance().statData.addGame(difficulty, (int)currentScore, false, MediaPlayer.PlayPosition.TotalSeconds);
            newSongTimer.Start();
        }

        void doWin()
        {
            for (int i = 0; i < answerButtons.Count; i++)
            {
                if (i != answerIndex)
                {
                    answerButtons[i].IsEnabled = false;
                }
                else
                {
                    answerButtons[i].Background = new SolidColorBrush((Color)Resources["PhoneAccentColor"]);
                }
            }
            choosingNewSong = true;

            // The running total, best song and first-try count feed the round summary built in
            // doRoundOver.
            cumulativeScore += currentScore;
            totalScoreBlock.Text = "Total score: " + (int)cumulativeScore;

            spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
            if (currentScore > bestSongScore)
            {
                bestSong = answerSong.Name;
                bestSongScore = currentScore;
            }

            firstTryCount += firstTry ? 1 : 0;

            totalCumulativeTime += MediaPlayer.PlayPosition.TotalSeconds;

            StatManager.getInstance().statData.addGame(difficulty, (int)currentScore, firstTry, MediaPlayer.PlayPosition.TotalSeconds);
            // With rounds on, doRoundOver records the round; with them off, the running total.
            if (!GameSettings.getInstance().RoundsEnabled)
            {
                StatManager.getInstance().statData.addRound(difficulty, (int)cumulativeScore, GameSettings.getInstance().RoundsEnabled);
            }

            newSongTimer.Start();
        }

        void doRoundOver()
        {
            StatManager.getInstance().statData.addRound(difficulty, (int)cumulativeScore, GameSettings.getInstance().RoundsEnabled);

            gameIsOver = true;
            // Builds the results address: with SongsPerRound 5, 3 first-try wins and 40 s in
            // total, percentCorrect is 60.00 and averageTime is 8.00. The best song's name is
            // escaped for the query string, and MultOut_Completed navigates there when the
            // out-animation ends.
            nextPage = String.Format("/Name My Tune Shared;component/RoundCompletedPage.xaml?finalScore={0}&percentCorrect={1:0.00}&averageTime={2:0.00}&fastestSong={3}&fastestScore={4}",
                (int)cumulativeScore, 100.0 * firstTryCount / GameSettings.getInstance().SongsPerRound, 
                totalCumulativeTime / GameSettings.getInstance().SongsPerRound, Uri.EscapeDataString(bestSong), (int)bestSongScore);

            MultOut.Begin();
        }

        void writeRoundLength()
        {
            if (GameSettings.getInstance().RoundsEnabled)
            {
                songsLeftText.Text = "Song " + (GameSettings.getInstance().SongsPerRound - songsLeft) + " of " + GameSettings.getInstance().SongsPerRound;
            }
            else
            {
                songsLeftText.Text = "Round length: Infinite!";
            }
        }
        void pickNewSong()
        {
            if (GameSettings.getInstance().RoundsEnabled)
            {
                // songsLeft is checked before it is decremented: with 5 songs per round, picks one
                // to five take it from 5 down to 0, and the sixth call ends the round.
                if (songsLeft == 0)
                {
                    doRoundOver();
                    return;
                }

                songsLeft--;
                writeRoundLength();
            }

            answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];

            // Only check for occurrence if there are at least as many songs as the round length
            if (GameSettings.getInstance().RoundsEnabled && MusicPresenter.Current.AllSongs.Distinct().Count() >= GameSettings.getInstance().SongsPerRound)
            {
                // Redraws until the song has not yet been an answer on this page; the guard above
                // allows this only when there are at least as many distinct songs as the round is
                // long.
                while (previousAnswers.Contains(answerSong))
                {
                    answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];
                }
            }
            previousAnswers.Add(answerSong);
           
            // Until some song scores, the latest answer stands as the best song, so the results
            // address always has a name.
            if (bestSongScore == 0)
            {
                bestSong = answerSong.Name;
            }


            List<string> otherChoices = new List<string>();
            // This needs 3 names distinct from each other. When the library holds 3 names or fewer,
            // the answer's name is allowed among them, and repeats once every name is taken.
            int distinctNames = MusicPresenter.Current.AllSongs.Select(s => s.Name).Distinct().Count();
            while (otherChoices.Count < 3)
            {
                int next = r.Next(MusicPresenter.Current.AllSongs.Count);
                string nextName = MusicPresenter.Current.AllSongs[next].Name;
                // With only the names A and B and answer A, distinctNames is 2: A may be picked
                // because of the second clause, the first two picks must differ, and once both
                // names are taken repeats pass, giving for example B, A, B.
                if ((!otherChoices.Contains(nextName) || otherChoices.Count >= distinctNames) &&
                    (answerSong.Name != nextName || distinctNames <= 3))
                {
                    otherChoices.Add(MusicPresenter.Current.AllSongs[next].Name);
                }
            }
            // The correct name goes on one of the four buttons at random; the other three get the
            // decoys in order.
            answerIndex = r.Next(4);

            int choiceIndex = 0;
            for (int i = 0; i < answerButtons.Count; i++)
            {
                // Clears the accent highlight left by the previous answer.
                answerButtons[i].Background = new SolidColorBrush((Color)Resources["PhoneBackgroundColor"]);
                if (i != answerIndex)
                {
                    answerButtons[i].Content = otherChoices[choiceIndex++];
                }
            }
            answerButtons[answerIndex].Content = answerSong.Name;

            foreach (Button b in answerButtons)
            {
                b.IsEnabled = true;
            }

            MediaPlayer.Play(answerSong);
            spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
            // Each question starts at full score, as a first try.
            currentScore = StatManager.maxScore;
            firstTry = true;
            scoreTimer.Start();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Toggles playback; pausing also stops the score clock so time spent paused costs no
            // points.
            if (MediaPlayer.State == MediaState.Playing)
            {
                pauseImg.Opacity = 0;
                playImg.Opacity = 1;
                MediaPlayer.Pause();

                spectrumVisualizer1.Mode = VisualizerMode.STOPPING;
                scoreTimer.Stop();
            }
            else if (MediaPlayer.State == MediaState.Paused)
            {
                pauseImg.Opacity = 1;
                playImg.Opacity = 0;
                MediaPlayer.Resume();

                spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
                // Between songs no question is live, so the clock stays stopped.
                if (!choosingNewSong)
                {
                    scoreTimer.Start();
                }
            }
        }

        void songbutton_Click(object sender, RoutedEventArgs e)
        {
            if (choosingNewSong)
            {
                return;
            }

            Button origCaller = sender as Button;
            // The answer is judged by the button's text, so a decoy that carries the same name as
            // the answer also counts as right.
            if ((string)origCaller.Content == answerSong.Name)
            {
                scoreTimer.Stop();
                doWin();
            }
            else
            {
                // A wrong button is disabled so it cannot be penalised twice, and the song no
                // longer counts as a first try.
                origCaller.IsEnabled = false;
                currentScore *= scorePenalty;
                firstTry = false;
            }

        }


        string nextPage = "";
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // While unwinding to the start, nothing is saved or stopped. A finished game saves
            // only statistics; an unfinished one is saved so it can resume.
            if (GameSettings.backToStart)
            {
                return;
            }
            else if (gameIsOver)
            {
                StatManager.getInstance().statData.saveData();
            }
            else
            {
                saveGame();
            }
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Stop();
            }
            // Both timers stop so that no tick runs against the page after it is left.
            newSongTimer.Stop();
            scoreTimer.Stop();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (localBackToStart)
            {
                return;
            }

            // A restored question replays its song from full score; otherwise, including when the
            // save was taken between songs, a fresh question is picked.
            if (SaveGameState.gameIsSaved() && loadGame())
            {
                writeRoundLength();
                totalScoreBlock.Text = "Total score: " + (int)cumulativeScore;

                foreach (Button b in answerButtons)
                {
                    b.IsEnabled = true;
                }

                MediaPlayer.Play(answerSong);
                spectrumVisualizer1.Mode = VisualizerMode.ACTIVE;
                currentScore = StatManager.maxScore;
                firstTry = true;
                scoreTimer.Start();
            }
            else
            {
                pickNewSong();
            }

            // A light theme swaps in dark versions of the play and pause icons.
            if (!GameSettings.IsDarkTheme())
            {
                pauseImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/pauseDark.png", UriKind.RelativeOrAbsolute));
                playImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/playDark.png", UriKind.RelativeOrAbsolute));
            }
        }
        void saveGame()
        {
            MyGameState gameState = new MyGameState();
            gameState.DifficultyMode = difficulty;
            gameState.SongsLeft = songsLeft;
            gameState.AnswerSong = answerSong.Name;
            gameState.AnswerSongIndex = answerIndex;
            // Decoys are saved in button order, which loadGame relies on to put them back on the
            // same buttons.
            for (int i = 0; i < answerButtons.Count; i++)
            {
                if (i != answerIndex)
                {
                    gameState.OtherAnswerChoices.Add((string)answerButtons[i].Content);
                }
            }

            gameState.TotalScore = cumulativeScore;
            gameState.BestSong = bestSong;
            gameState.BestSongScore = bestSongScore;
            gameState.FirstTryCount = firstTryCount;
            gameState.TotalTime = totalCumulativeTime;

            // Records whether the save was taken between questions, in which case loadGame does
            // not restore the question.
            gameState.ChoosingNewSong = choosingNewSong;

            SaveGameState.saveGame(gameState);

            // Make sure free game setting is saved
            GameSettings.saveSettings();
        }
        bool loadGame()
        {
            MyGameState gameState = SaveGameState.loadGame();
            if (gameState != null)
            {
                songsLeft = gameState.SongsLeft;
                answerIndex = gameState.AnswerSongIndex;
                cumulativeScore = gameState.TotalScore;
                bestSong = gameState.BestSong;
                bestSongScore = gameState.BestSongScore;
                firstTryCount = gameState.FirstTryCount;
                totalCumulativeTime = gameState.TotalTime;

                // Between questions only the totals are restored, and returning false makes the
                // Loaded handler pick a new song; songsLeft is already restored, so the round
                // count carries on.
                if (gameState.ChoosingNewSong)
                {
                    totalScoreBlock.Text = "Total score: " + (int)cumulativeScore;
                    return false;
                }
                int choiceIndex = 0;
                for (int i = 0; i < answerButtons.Count; i++)
                {
                    if (i != answerIndex)
                    {
                        answerButtons[i].Content = gameState.OtherAnswerChoices[choiceIndex++];
                    }
                }

                answerSong = null;
                // The answer is matched by name against the library, and the first song with that
                // name is taken.
                foreach (Song s in MusicPresenter.Current.AllSongs)
                {
                    if (s.Name == gameState.AnswerSong)
                    {
                        answerSong = s;
                        break;
                    }
                }

                // If the song isn't found (because game restarted after playing played songs)
                // Just pick a random song
                if (answerSong == null)
                {
                    answerSong = MusicPresenter.Current.AllSongs[r.Next(MusicPresenter.Current.AllSongs.Count)];
                }
                // The found or substituted answer name goes on the saved answer button, so the
                // song that plays and the correct button agree.
                answerButtons[answerIndex].Content = answerSong.Name;

                return true;
            }
            return false;
        }
    }
}
