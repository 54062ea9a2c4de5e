/*
 * Pins down the rules that the player tasks depend on: score drain and penalty, timeout, round
 * length, grades, stat records, resume, playlist persistence, library minimum and upgrade prompt
 * timing. Most tests launch through Phone and read controls or StatManager. The stats test builds
 * a StatData directly. The constructor empties the store before each test, and launches within one
 * test keep what earlier launches stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Xunit;

namespace MusicGameTest.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        public RuleTests() { Phone.CleanStore(); }

        /// <summary>
        /// Launches the free version and starts a multiple-choice game, stopping on song 1.
        /// </summary>
        static Phone MultipleChoice(string music)
        {
            var phone = new Phone(music);
            phone.Do("wait 1", "tap playGameButton", "wait 1", "tap multipleChoiceButton", "wait 1");
            return phone;
        }

        /// <summary>
        /// Takes the text after the colon. For "Total score: 750", int.Parse accepts the leading
        /// space and returns 750. Text with no colon throws.
        /// </summary>
        static int Number(string text) { return int.Parse(text.Split(':')[1]); }

        [Fact]
        public void SongScore_DrainsOverTheSettingsSeconds_AndAWrongAnswerCostsAQuarter()
        {
            var phone = MultipleChoice(Phone.Music(20));
            phone.Do("wait 15");
            int score = Number(phone.Find<TextBlock>("songScoreBlock").Text);
            // The expected score comes from the real play position: 1000 drains over 30 seconds.
            // At 15 s, 500 has drained, so the score should be about 500, within 5.
            double drained = Microsoft.Xna.Framework.Media.MediaPlayer.PlayPosition.TotalSeconds / 30 * 1000;
            Assert.InRange(score, 1000 - drained - 5, 1000 - drained + 5);
            phone.Do("tap " + phone.Wrong);
            phone.Do("tap " + phone.Answer);
            // Wrong then right, back to back, must leave three quarters of the score. For example,
            // 500 gives 375, give or take 2 for rounding and elapsed time.
            Assert.InRange(Number(phone.Find<TextBlock>("totalScoreBlock").Text), score * 3 / 4 - 2, score * 3 / 4 + 2);
        }

        [Fact]
        public void TimeOut_ShowsTheAnswerAndScoresNothing()
        {
            var phone = MultipleChoice(Phone.Music(20));
            string answer = phone.Answer;
            // 30.1 seconds passes the time limit. The next short wait must print the answer's line
            // highlighted, with the other buttons disabled.
            phone.Do("wait 30.1");
            Assert.Contains("(highlighted)", phone.Do("wait 0.1").Split('\n').Single(line => line.Contains("[" + answer + ":")));
            Assert.All(Phone.AnswerButtons.Where(name => name != answer), name => Assert.False(phone.Find<Button>(name).IsEnabled));
            Assert.Equal("Total score: 0", phone.Find<TextBlock>("totalScoreBlock").Text);
            // The timed-out song counts as played but adds nothing to the total.
            Assert.Equal(1, StatManager.getInstance().statData.MultipleChoice.SongsPlayed);
            Assert.Equal(0, StatManager.getInstance().statData.MultipleChoice.TotalScore);
        }

        [Fact]
        public void Round_EndsAfterNSongsWithoutRepeat_AndNeverWithRoundsOff()
        {
            // With exactly ten songs, ten distinct names across the round show that none repeats.
            var phone = MultipleChoice(Phone.Music(10));
            var played = new List<string>();
            for (int i = 1; i <= 10; i++)
            {
                Assert.Contains("Song " + i + " of 10", phone.Find<TextBlock>("songsLeftText").Text);
                played.Add(Phone.Playing);
                phone.Do("tap " + phone.Answer, "wait 2");
            }
            Assert.Equal(10, played.Distinct().Count());
            Assert.Contains("== RoundCompletedPage ==", phone.Do("wait 1"));

            // Continue returns to mode choice with rounds still on, so one tap turns them off.
            // Eleven answers then pass ten songs without leaving the game.
            phone.Do("tap continueButton", "wait 1", "tap enableRoundsCheckBox", "tap multipleChoiceButton", "wait 1");
            for (int i = 1; i <= 11; i++) phone.Do("tap " + phone.Answer, "wait 2");
            Assert.Contains("== MultipleChoiceMode ==", phone.Do("wait 1"));
            Assert.Equal("Round length: Infinite!", phone.Find<TextBlock>("songsLeftText").Text);
        }

        [Theory]
        [InlineData(8701, "A+")]
        [InlineData(8700, "A")]
        [InlineData(7701, "A")]
        [InlineData(6701, "B")]
        [InlineData(5701, "C")]
        [InlineData(4701, "D")]
        [InlineData(4700, "F")]
        public void Grade_BoundariesOverTenSongs(int finalScore, string grade)
        {
            var phone = new Phone(Phone.Music(20));
            // Every value the results page reads comes from the query string, and only finalScore
            // varies. Scores just above 8700, 7700, 6700, 5700 and 4700 reach the next grade,
            // while 8700 itself stays A and 4700 gets F.
            phone.Navigate("RoundCompletedPage.xaml?finalScore=" + finalScore + "&percentCorrect=50.00&averageTime=3.00&fastestSong=Song 01&fastestScore=900");
            phone.Do("wait 1");
            Assert.Equal(grade, phone.Find<TextBlock>("gradeBlock").Text);
            Assert.NotEqual("", phone.Find<TextBlock>("encouragementBlock").Text);
        }

        [Fact]
        public void Stats_KeepTheBestTotalApartForRoundsOnAndOff()
        {
            // A 300 after a 500 leaves the rounds best at 500. An 800 with rounds off goes only to
            // the endless best. Key entry keeps its own records, so its endless best stays 0.
            var stats = new StatData();
            stats.addRound(Difficulty.MULTIPLE_CHOICE, 500, true);
            stats.addRound(Difficulty.MULTIPLE_CHOICE, 300, true);
            stats.addRound(Difficulty.MULTIPLE_CHOICE, 800, false);
            stats.addRound(Difficulty.KEY_ENTRY, 900, true);
            Assert.Equal(500, stats.MultipleChoice.BestRoundScore);
            Assert.Equal(800, stats.MultipleChoice.BestEndlessScore);
            Assert.Equal(900, stats.KeyEntry.BestRoundScore);
            Assert.Equal(0, stats.KeyEntry.BestEndlessScore);
        }

        [Fact]
        public void SavedGame_LeftBetweenTwoSongs_ResumesWithTheNextSong()
        {
            var phone = MultipleChoice(Phone.Music(20));
            // No wait after the answer, so the game is saved between two songs.
            phone.Do("tap " + phone.Answer);
            string total = phone.Find<TextBlock>("totalScoreBlock").Text;
            phone.Do("back", "wait 1", "back", "wait 1");
            // The save records that a new song was being chosen. Resume must therefore start song
            // 2 with every button enabled and the playing song among the choices.
            Assert.True(SaveGameState.loadGame().ChoosingNewSong);

            string screen = phone.Do("tap resumeButton", "wait 1");
            Assert.Contains("Song 2 of 10", screen);
            Assert.Contains(total, screen);
            Assert.All(Phone.AnswerButtons, name => Assert.True(phone.Find<Button>(name).IsEnabled));
            Assert.Contains(Phone.Playing, Phone.AnswerButtons.Select(name => (string)phone.Find<Button>(name).Content));
        }

        [Fact]
        public void PlaylistFilter_KeptAcrossLaunches_AndClearedByAllSongs()
        {
            string music = Phone.Music(20, ("Road Trip", 10));
            var phone = new Phone(music, paid: true);
            // Picks "Road Trip" and starts a game, then quits, leaving the filter stored.
            phone.Do("wait 1", "tap playGameButton", "wait 1", "pick playlistPicker 1", "tap keyEntryButton", "wait 1", "back", "wait 1", "quit");

            phone = new Phone(music, paid: true);
            // The next launch loads only the playlist's ten songs, yet the picker shows "<All
            // songs>". Starting a game from it widens the library back to twenty, and a third
            // launch keeps twenty.
            Assert.Equal(10, MusicPresenter.Current.AllSongs.Count);
            Assert.Contains("playlistPicker: <All songs>", phone.Do("wait 1", "tap playGameButton", "wait 1"));
            phone.Do("tap multipleChoiceButton", "wait 1");
            Assert.Equal(20, MusicPresenter.Current.AllSongs.Count);

            new Phone(music, paid: true);
            Assert.Equal(20, MusicPresenter.Current.AllSongs.Count);
        }

        [Fact]
        public void Library_OfFewerThanTenSongs_ClosesTheApp()
        {
            // Nine songs is below the minimum, so the launch warns and closes the app.
            var phone = new Phone(Phone.Music(9));
            Assert.Contains("Not enough music", phone.Started);
            Assert.True(phone.Device.Closed);
        }

        [Fact]
        public void UpgradePrompt_OnTheFirstAndEveryThirdLaunch()
        {
            string music = Phone.Music(20);
            // Four launches on one folder with the store kept between them: only the first and the
            // fourth show the prompt.
            var prompted = Enumerable.Range(0, 4).Select(i => new Phone(music).Started.Contains("Upgrade and Get More Features!")).ToList();
            Assert.Equal(new[] { true, false, false, true }, prompted);
        }
    }
}
