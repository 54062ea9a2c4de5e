/*
 * Drives the whole app through Phone, one test per task a player can do. Each test builds a music
 * folder, launches with a Phone, sends text commands such as "wait", "tap", "pick", "type" and
 * "key", and checks the screen text those commands print. It also reads static app state directly:
 * GameSettings, SaveGameState, StatManager and MediaPlayer. A command usually follows a "wait 1",
 * which gives the page time to load before anything on it is tapped. Several tests launch twice on
 * one folder, and what the first launch stored is still there for the second.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace MusicGameTest.Tests
{
    /// <summary>One test for each thing that a player can do, driven through the phone.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this empties the isolated store before
        /// every test. Without it, a saved game, settings or stats from an earlier test would leak
        /// in; for example, the resume button would be enabled.
        /// </summary>
        public JobTests() { Phone.CleanStore(); }

        [Fact]
        public void Start_FreeVersionWarnsAndShowsHome()
        {
            // Fifteen songs while media is already playing. Each launch warning is asserted
            // separately, and so is the upgrade prompt, which shows because this is a first launch
            // on a clean store.
            var phone = new Phone(Phone.Music(15), playing: true);
            Assert.Contains("Music playing", phone.Started);
            Assert.Contains("Not much music", phone.Started);
            Assert.Contains("Upgrade and Get More Features!", phone.Started);
            Assert.True(GameSettings.FreeVersion);
            // Resume is disabled because the store was just emptied, so no game is saved.
            string screen = phone.Do("wait 1");
            Assert.Contains("[resumeButton: resume] (disabled)", screen);
            Assert.Contains("[playGameButton: play]", screen);
            Assert.Contains("[statsButton: stats]", screen);
            Assert.Contains("[aboutButton: about]", screen);
            Assert.Contains("[upgradeButton: upgrade]", screen);
        }

        [Fact]
        public void ChooseModeFree_RoundsBoxUpgradeOffersAndFreshGame()
        {
            var phone = new Phone(Phone.Music(20));
            string screen = phone.Do("wait 1", "tap playGameButton", "wait 1");
            Assert.Contains("== SelectModePage ==", screen);
            Assert.Contains("playlistPicker: <Upgrade to filter by playlist>", screen);
            // Cancelling the upgrade offer must print nothing that "opens". Confirming it on the
            // next line launches the marketplace detail task.
            Assert.DoesNotContain("opens", phone.Do("tap ellipse1", "cancel"));
            screen = phone.Do("tap ellipse1", "ok");
            Assert.Contains("Upgrade and Unlock Playlist Filters", screen);
            Assert.Contains("The phone opens MarketplaceDetailTask", screen);

            // Plants a saved game worth 500 directly. Starting from mode choice must discard it,
            // so the total reads 0 and the save is gone (asserted at the end of this test).
            SaveGameState.saveGame(new MyGameState { TotalScore = 500, AnswerSong = "Song 01" });
            // Rounds start enabled, so one tap unchecks the box. That is why the game page reports
            // an infinite round length.
            Assert.Contains("[ ] enableRoundsCheckBox", phone.Do("tap enableRoundsCheckBox"));
            screen = phone.Do("tap keyEntryButton", "wait 1");
            Assert.Contains("== SongEntryMode ==", screen);
            Assert.Contains("Total score: 0", screen);
            Assert.Contains("Round length: Infinite!", screen);
            Assert.False(GameSettings.getInstance().RoundsEnabled);
            Assert.False(SaveGameState.gameIsSaved());
        }

        [Fact]
        public void ChooseModePaid_PlaylistFilterAndItsLimits()
        {
            // Music(20, ...) makes "Road Trip" songs 11–20 and "Short" songs 12–20. With 9 songs,
            // "Short" falls below the ten-song minimum.
            var phone = new Phone(Phone.Music(20, ("Road Trip", 10), ("Short", 9)), paid: true);
            Assert.DoesNotContain("upgrade", phone.Do("wait 1"));
            Assert.False(GameSettings.FreeVersion);
            Assert.Contains("playlistPicker: <All songs> | Road Trip | Short", phone.Do("tap playGameButton", "wait 1"));
            Assert.Contains("Playlist Filters", phone.Do("tap ellipse1"));

            // Index 0 is "<All songs>", so index 2 is "Short". The refusal puts the picker back on
            // all songs.
            string screen = phone.Do("pick playlistPicker 2");
            Assert.Contains("Not enough songs", screen);
            Assert.Contains("playlistPicker: <All songs>", screen);

            screen = phone.Do("pick playlistPicker 1", "tap multipleChoiceButton", "wait 1");
            Assert.Contains("== MultipleChoiceMode ==", screen);
            // The paid version shows no ad at all.
            Assert.DoesNotContain("(ad:", screen);
            Assert.Equal(10, MusicPresenter.Current.AllSongs.Count);
            // Zero-padded names make ordinal order match numeric order, so every song must be
            // "Song 11" or later, i.e. from the playlist.
            Assert.True(MusicPresenter.Current.AllSongs.All(song => string.CompareOrdinal(song.Name, "Song 11") >= 0));
            Assert.True(string.CompareOrdinal(Phone.Playing, "Song 11") >= 0);

            // A playlist of 10 that lists a song twice still gives a round its 10 songs.
            string music = Phone.Music(20);
            // Range(11, 9) gives Song 11 to Song 19, and Append(11) repeats Song 11. That makes
            // ten lines with no "#EXTM3U" header, but only nine distinct songs.
            File.WriteAllLines(Path.Combine(music, "Twice.m3u"), Enumerable.Range(11, 9).Append(11).Select(i => $"Song {i:00}.mp3"));
            phone = new Phone(music, paid: true);
            phone.Do("wait 1", "tap playGameButton", "wait 1", "pick playlistPicker 1", "tap multipleChoiceButton", "wait 1");
            // Nine right answers, each followed by the two-second gap, should reach the tenth
            // song. Running them on a task with a 10-second wait turns a round that never gets
            // there into a test failure instead of a stuck run.
            var round = Task.Run(() => { for (int i = 1; i < 10; i++) phone.Do("tap " + phone.Answer, "wait 2"); });
            Assert.True(round.Wait(10000));
            Assert.Equal("Song 10 of 10", phone.Find<TextBlock>("songsLeftText").Text);
        }

        [Fact]
        public void MultipleChoice_PlaysScoresAndRecords()
        {
            var phone = new Phone(Phone.Music(20));
            string screen = phone.Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1");
            Assert.Contains("Song 1 of 10", screen);
            // In the free version, one ad network's banner must show and the other's must not.
            Assert.Contains("(ad: AdDuplex)", screen);
            Assert.DoesNotContain("(ad: pubCenter)", screen);
            var names = Phone.AnswerButtons.Select(name => (string)phone.Find<Button>(name).Content).ToList();
            // Four distinct names are on offer, and one of them is the song that is playing.
            Assert.Equal(4, names.Distinct().Count());
            Assert.Contains(Phone.Playing, names);

            string wrong = phone.Wrong, answer = phone.Answer, first = Phone.Playing;
            // A wrong tap disables only that button.
            Assert.Contains("[" + wrong + ": " + phone.Find<Button>(wrong).Content + "] (disabled)", phone.Do("tap " + wrong));
            // A right answer after a wrong one still scores and counts the song. It does not count
            // as a first try, and the best round score stays 0 because the round is not over.
            screen = phone.Do("tap " + answer);
            Assert.Contains("(highlighted)", screen);
            Assert.DoesNotContain("Total score: 0", screen);
            Assert.Equal(1, StatManager.getInstance().statData.MultipleChoice.SongsPlayed);
            Assert.Equal(0, StatManager.getInstance().statData.MultipleChoice.FirstTryCount);
            Assert.Equal(0, StatManager.getInstance().statData.MultipleChoice.BestRoundScore);

            // The next song must arrive between 1.9 and 2.1 seconds after the right answer.
            Assert.DoesNotContain("Song 2 of 10", phone.Do("wait 1.9"));
            Assert.Contains("Song 2 of 10", phone.Do("wait 0.2"));
            Assert.NotEqual(first, Phone.Playing);
            // Captures the visualizer bars once. The checks after the pause and after the resume
            // read the same shapes.
            var bars = phone.Find<SpectrumVisualizer>("spectrumVisualizer1").Children.Cast<System.Windows.Shapes.Rectangle>();

            string score = phone.Find<TextBlock>("songScoreBlock").Text;
            // button1 pauses. For five seconds the song score stays the same and every bar sits at
            // height 4. The second tap resumes playback, the bars move again and the score drains.
            phone.Do("tap button1", "wait 5");
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            Assert.Equal(score, phone.Find<TextBlock>("songScoreBlock").Text);
            Assert.All(bars, bar => Assert.Equal(4, bar.Height));
            phone.Do("tap button1", "wait 1");
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Contains(bars, bar => bar.Height > 4);
            Assert.NotEqual(score, phone.Find<TextBlock>("songScoreBlock").Text);

            // A library of 12 songs with 3 names still gets its four choices.
            string music = Phone.Music(0);
            // Three names times four extensions gives 12 files that share only 3 names, one short
            // of the four distinct choices a question shows.
            foreach (string name in new[] { "Intro", "Outro", "Interlude" })
            {
                foreach (string extension in new[] { ".mp3", ".wma", ".m4a", ".aac" }) File.WriteAllText(Path.Combine(music, name + extension), "");
            }
            // The whole launch runs inside the task. If the first question never appears, the
            // 10-second wait fails the test instead of hanging it.
            var threeNames = Task.Run(() => new Phone(music).Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1"));
            Assert.True(threeNames.Wait(10000));
            Assert.Contains("Song 1 of 10", threeNames.Result);
        }

        [Fact]
        public void SongEntry_RightWrongEmptyAndGiveUp()
        {
            var phone = new Phone(Phone.Music(20));
            Assert.Contains("Song 1 of 10", phone.Do("wait 1", "tap playGameButton", "wait 1", "tap keyEntryButton", "wait 1"));
            // Enter on an empty box judges nothing: the result text stays empty.
            Assert.Contains("(ad: AdDuplex)", phone.Do("key songNameBox Enter"));
            Assert.Equal("", phone.Find<TextBlock>("resultText").Text);

            Assert.Contains("Try again", phone.Do("type songNameBox nothing like it", "key songNameBox Enter"));
            // Typing "so" lists suggestions in name order.
            Assert.Contains("suggestions: Song 01 | Song 02", phone.Do("type songNameBox so"));
            // Two Backs delete "so". The playing name is then typed in upper case and accepted, so
            // the match ignores case, and the submit button judges just as Enter does.
            string screen = phone.Do("key songNameBox Back", "key songNameBox Back", "type songNameBox " + Phone.Playing.ToUpper(), "tap submitButton");
            Assert.Contains("Correct!", screen);
            Assert.NotEqual("Total score: 0", phone.Find<TextBlock>("totalScoreBlock").Text);
            // The answer came on the second try, so the first-try count stays 0.
            Assert.Equal(0, StatManager.getInstance().statData.KeyEntry.FirstTryCount);
            Assert.Equal(0, StatManager.getInstance().statData.KeyEntry.BestRoundScore);

            phone.Do("wait 2");
            // While paused, give up is disabled. After the resume, the "\n" right after "]" shows
            // the button is enabled, since a disabled one would be followed by " (disabled)".
            Assert.Contains("[giveupButton: give up] (disabled)", phone.Do("tap button1"));
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            Assert.Contains("[giveupButton: give up]\n", phone.Do("tap button1").Replace("\r", ""));
            string playing = Phone.Playing;
            screen = phone.Do("tap giveupButton");
            // Giving up prints the answer on its own line, indented by two spaces, and locks the
            // entry box. The given-up song still counts, which brings songs played to 2.
            Assert.Contains("  " + playing + "\n", screen.Replace("\r", ""));
            Assert.Contains("songNameBox: \"\" (disabled)", screen);
            Assert.Equal(2, StatManager.getInstance().statData.KeyEntry.SongsPlayed);
        }

        [Fact]
        public void SaveAndResume_SameTotalCountAndChoices()
        {
            var phone = new Phone(Phone.Music(20));
            phone.Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1");
            // The wait after the answer moves the game to song 2. Its choices and total are
            // recorded before leaving.
            phone.Do("tap " + phone.Answer, "wait 2");
            var names = Phone.AnswerButtons.Select(name => (string)phone.Find<Button>(name).Content).ToList();
            string total = phone.Find<TextBlock>("totalScoreBlock").Text;
            // The first back leaves the game for mode choice and the second reaches home. Leaving
            // saves the game, which enables resume.
            string screen = phone.Do("back", "wait 1", "back", "wait 1");
            Assert.Contains("[resumeButton: resume]\n", screen.Replace("\r", ""));
            Assert.True(SaveGameState.gameIsSaved());

            screen = phone.Do("tap resumeButton", "wait 1");
            Assert.Contains("== MultipleChoiceMode ==", screen);
            Assert.Contains("Song 2 of 10", screen);
            Assert.Contains(total, screen);
            // Resuming restores the same four choices in the same order.
            Assert.Equal(names, Phone.AnswerButtons.Select(name => (string)phone.Find<Button>(name).Content));

            // Starting a new game from mode choice discards the saved one.
            phone.Do("back", "wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton");
            Assert.False(SaveGameState.gameIsSaved());
        }

        [Fact]
        public void RoundCompleted_ShowsResultsAndGoesBackToModeChoice()
        {
            string music = Phone.Music(0);
            // Every name holds "&". The results page must still show exactly one of the two played
            // names as the fastest song.
            for (int i = 1; i <= 20; i++) File.WriteAllText(Path.Combine(music, $"Rock & Roll {i:00}.mp3"), "");
            var phone = new Phone(music);
            // Set after launch, so the new settings instance made by the launch is the one that
            // gets two songs per round.
            GameSettings.getInstance().SongsPerRound = 2;
            phone.Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1");
            string first = Phone.Playing;
            phone.Do("tap " + phone.Answer, "wait 2");
            // A save planted mid-round must be gone once the round completes.
            SaveGameState.saveGame(new MyGameState());
            string second = Phone.Playing;
            string screen = phone.Do("tap " + phone.Answer, "wait 3");
            Assert.Contains("== RoundCompletedPage ==", screen);
            // Two first-try answers give 100.00% and the top grade.
            Assert.Contains("100.00%", screen);
            Assert.Contains("A+", screen);
            Assert.Contains(phone.Find<TextBlock>("fastestSongBlock").Text, new[] { first, second });
            Assert.DoesNotContain("stats unavailable", screen);
            Assert.False(SaveGameState.gameIsSaved());
            Assert.Contains("== SelectModePage ==", phone.Do("tap continueButton", "wait 1"));

            // Opening the results page with no query values shows "stats unavailable".
            phone.Navigate("RoundCompletedPage.xaml");
            Assert.Contains("stats unavailable", phone.Do("wait 1"));
        }

        [Fact]
        public void Stats_ShowWhatGamesRecordedAcrossLaunches()
        {
            string music = Phone.Music(20);
            var phone = new Phone(music);
            GameSettings.getInstance().SongsPerRound = 2;
            phone.Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1");
            phone.Do("tap " + phone.Answer, "wait 2");
            phone.Do("tap " + phone.Answer, "wait 3");
            int best = StatManager.getInstance().statData.MultipleChoice.BestRoundScore;
            // Two quick first-try answers, each worth close to 1000, push the best round past
            // 1900.
            Assert.True(best > 1900);

            // The new launch resets StatManager, so the stats page must read them back from the
            // store.
            phone = new Phone(music);
            string screen = phone.Do("wait 1", "tap statsButton", "wait 1");
            Assert.Contains("== StatsPage ==", screen);
            // Multiple choice is listed first. The line "songs played: 0" belongs to the unplayed
            // key-entry mode.
            Assert.Contains("songs played: 2\n  right on the first try: 100%", screen.Replace("\r", ""));
            Assert.Contains("best round total: " + best, screen);
            Assert.Contains("songs played: 0", screen);
            Assert.Contains("== Home ==", phone.Do("back", "wait 1"));
        }

        [Fact]
        public void About_OpensSearchFeedbackAndReview()
        {
            var phone = new Phone(Phone.Music(20));
            // Each about-page button prints the task it launches, together with that task's
            // arguments.
            string screen = phone.Do("wait 1", "tap aboutButton", "wait 1", "tap searchMarketplaceButton", "tap sendEmailButton", "tap reviewButton");
            Assert.Contains("opens MarketplaceSearchTask SearchTerms: Lorverex", screen);
            Assert.Contains("opens EmailComposeTask To: feedback@mail.example, Subject: Name My Tune feedback", screen);
            Assert.Contains("opens MarketplaceReviewTask", screen);
            Assert.Contains("== Home ==", phone.Do("back", "wait 1"));
        }

        [Fact]
        public void Upgrade_OpensTheAppsMarketplacePage()
        {
            var phone = new Phone(Phone.Music(20));
            // No content identifier is given, so the detail task is opened for this app itself.
            Assert.Contains("opens MarketplaceDetailTask ContentIdentifier: (none), ContentType: Applications", phone.Do("wait 1", "tap upgradeButton"));
        }

        [Fact]
        public void Lifecycle_SettingsSavedLicenceCheckedAndBackCloses()
        {
            string music = Phone.Music(20);
            var phone = new Phone(music);
            // Rounds are turned off and a game is started before the app is deactivated. The
            // licence then becomes paid while the app is away.
            phone.Do("wait 1", "tap playGameButton", "wait 1", "tap enableRoundsCheckBox", "tap multipleChoiceButton", "wait 1", "deactivate");
            LicenseInformation.Paid = true;
            // Reactivating rechecks the licence, and the game comes back still set to infinite
            // rounds.
            string screen = phone.Do("activate", "wait 1");
            Assert.False(GameSettings.FreeVersion);
            Assert.Contains("Round length: Infinite!", screen);
            // Two backs reach home, and one more back closes the app.
            phone.Do("back", "wait 1", "back", "wait 1");
            Assert.IsType<Home>(phone.Device.Page);
            Assert.Contains("The app has closed.", phone.Do("back"));
            Assert.True(phone.Device.Closed);

            // A fresh launch on the same folder still has rounds unchecked, so the setting was
            // stored.
            phone = new Phone(music, paid: true);
            Assert.Contains("[ ] enableRoundsCheckBox", phone.Do("wait 1", "tap playGameButton", "wait 1"));
        }
    }
}
