/*
 * Shows the end-of-round summary. Scores passed in the navigation query string are displayed and
 * turned into a letter grade with a random encouragement line, and the saved game is deleted. If
 * the page is reached without a finalScore value, it is treated as a forced exit from a round and
 * plays a different animation. Leaving by Continue or Back sets GameSettings.backToStart and goes
 * back in the stack. The completed-round path goes back only after the CompletedOut animation
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.ComponentModel;


namespace MusicGameTest
{
    public partial class RoundCompletedPage : PhoneApplicationPage
    {

        public RoundCompletedPage()
        {
            InitializeComponent();
            statsUnavailableBlock.Opacity = 0;

            // Because the handler is wired here, the GoBack on the Continue path waits for the
            // exit animation to finish.
            CompletedOut.Completed += new EventHandler(CompletedOut_Completed);
        }

        private void CompletedOut_Completed(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // This runs before the validity check, so even a forced exit clears the save, and Home
            // will then disable Resume.
            SaveGameState.deleteSavedGame();


            if (validCompletedPage())
            {
                // Values are shown exactly as passed. Only finalScore is checked, so the other
                // three keys must come with it.
                finalScoreBlock.Text = NavigationContext.QueryString["finalScore"];
                percentCorrectBlock.Text = NavigationContext.QueryString["percentCorrect"] + "%";
                averageTimeBlock.Text = NavigationContext.QueryString["averageTime"] + " s";
                fastestSongBlock.Text = NavigationContext.QueryString["fastestSong"];


                // The score is normalised against the maximum possible for the round. For example,
                // 8500 over 10 songs × a maxScore of 1000 gives 0.85, which grades A. Changing
                // SongsPerRound mid-round would skew this.
                double normalizedScore = Convert.ToDouble(finalScoreBlock.Text);
                normalizedScore /= (GameSettings.getInstance().SongsPerRound * StatManager.maxScore);

                List<string> encouragementToDisplay = new List<string>();

                // Each band is a strict lower bound, stepping down by 0.1 from 0.87: above 0.87 is
                // A+, above 0.77 is A, above 0.67 is B, above 0.57 is C, above 0.47 is D, and
                // anything else is F. A score of exactly 0.87 therefore grades A, and 0.5 grades
                // D.
                Double ScoreRange = 0.87;
                if (normalizedScore > ScoreRange)
                {
                    gradeBlock.Text = "A+";
                    encouragementToDisplay.Add("You're either cheating or really, really good.");
                    encouragementToDisplay.Add("We bow down to you, Name My Tune god.");
                    encouragementToDisplay.Add("It doesn't get much better than that.");

                }
                else if (normalizedScore > ScoreRange - 0.10)
                {
                    gradeBlock.Text = "A";
                    encouragementToDisplay.Add("You're a Name My Tune expert!");
                    encouragementToDisplay.Add("You're a Name My Tune guru!");
                    encouragementToDisplay.Add("You are fabulous!");
                    encouragementToDisplay.Add("You're a shining star!");
                    encouragementToDisplay.Add("You're out of this world!");
                }
                else if (normalizedScore > ScoreRange - 0.2)
                {
                    gradeBlock.Text = "B";
                    encouragementToDisplay.Add("Not too shabby!");
                    encouragementToDisplay.Add("You can do it!");
                    encouragementToDisplay.Add("Nice above average job!");
                    encouragementToDisplay.Add("Good work!");
                    encouragementToDisplay.Add("Almost perfect!");
                }
                else if (normalizedScore > ScoreRange - 0.3)
                {
                    gradeBlock.Text = "C";
                    encouragementToDisplay.Add("Could have done worse.");
                    encouragementToDisplay.Add("Better luck next time!");
                    encouragementToDisplay.Add("You're great at being average!");
                    encouragementToDisplay.Add("You did a very average job!");
                    encouragementToDisplay.Add("You must have just been unlucky.");
                }
                else if (normalizedScore > ScoreRange - 0.4)
                {

                    gradeBlock.Text = "D";
                    encouragementToDisplay.Add("You should listen to your music more.");
                    encouragementToDisplay.Add("Well, you could have done worse.");
                    encouragementToDisplay.Add("Better luck next time.");
                }
                else
                {
                    gradeBlock.Text = "F";
                    encouragementToDisplay.Add("Are you sure this is your music?");
                    encouragementToDisplay.Add("Were you listening?");
                    encouragementToDisplay.Add("Maybe you should invest in Q-tips...");
                    encouragementToDisplay.Add("Try guessing randomly next time.");
                }


                Random rand = new Random();
                // Next(Count) returns 0 to Count-1, so any line in the chosen band can appear.
                // Every band adds at least three lines, so the list is never empty here.
                encouragementBlock.Text = encouragementToDisplay[rand.Next(encouragementToDisplay.Count)];

                CompletedIn.Begin();
            }
            else
            {
                // Called when the user navigates away from a round, so that you can't back out of it
                CompletedIn_Copy1.Begin();
            }

        }

        /// <summary>
        /// A completed round is recognised only by the presence of finalScore in the query string.
        /// </summary>
        private Boolean validCompletedPage()
        {
            return NavigationContext.QueryString.ContainsKey("finalScore");

        }



        private void continueButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before either path, so it is already raised when the previous page
            // is shown.
            GameSettings.backToStart = true;
            // A completed round plays CompletedOut first, and CompletedOut_Completed then calls
            // GoBack. Otherwise the page goes back at once with no animation.
            if (validCompletedPage())
            {
                // if you have just completed a round
                CompletedOut.Begin();
            }
            else
            {
                // if you failed the round and are forced back
                NavigationService.GoBack();
                
            }
        }

        /// <summary>
        /// Back is cancelled and handled manually, with backToStart set so the stack unwinds the
        /// same way.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            GameSettings.backToStart = true;
            NavigationService.GoBack();
            // Cancelling the default back action keeps the framework from navigating again on top
            // of the GoBack just issued.
            e.Cancel = true;
        }


        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
        }
    }
}
