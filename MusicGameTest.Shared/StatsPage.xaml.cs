/*
 * Shows the recorded stats of both game modes and animates the page in and out. On arrival it
 * fills one text block per mode from the shared StatManager data and plays StatsIn. Pressing Back
 * plays StatsOut instead of leaving at once, and the page goes back only when that storyboard
 * completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace MusicGameTest
{
    public partial class StatsPage : PhoneApplicationPage
    {
        // Constructor
        public StatsPage()
        {
            InitializeComponent();

            StatsOut.Completed += new EventHandler(StatsOut_Completed);
        }

        private void StatsOut_Completed(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            StatData statData = StatManager.getInstance().statData;
            multipleChoiceStatsBlock.Text = describeStats(statData.MultipleChoice);
            keyEntryStatsBlock.Text = describeStats(statData.KeyEntry);
            StatsIn.Begin();
        }

        /// <summary>
        /// Shares and averages are taken over the songs played; with none played they show 0.
        /// </summary>
        private static String describeStats(ModeStats stats)
        {
            // Example: 7 first tries in 9 songs gives 100 × 7 / 9 = 77 by integer division, and a
            // score total of 5000 gives (int)(5000 / 9) = 555.
            int songs = Math.Max(stats.SongsPlayed, 1);
            return "songs played: " + stats.SongsPlayed
                + "\nright on the first try: " + (100 * stats.FirstTryCount / songs) + "%"
                + "\naverage song score: " + (int)(stats.TotalScore / songs)
                + "\naverage time: " + (stats.TotalTime / songs).ToString("0.00") + " s"
                + "\nbest round total: " + stats.BestRoundScore
                + "\nbest total, rounds off: " + stats.BestEndlessScore;
        }

        /// <summary>
        /// Back is cancelled so StatsOut can play. Its Completed handler then goes back.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            StatsOut.Begin();
            // Without the cancel the page would leave before StatsOut plays.
            e.Cancel = true;
        }
    }
}
