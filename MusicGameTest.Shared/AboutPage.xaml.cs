/*
 * Presents an about screen whose buttons hand off to phone tasks for a store search, a feedback
 * email and a store review. Arriving plays an in-animation. Leaving by the back key is held back
 * so an out-animation can run first, and that animation's completion handler then does the actual
 * navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace MusicGameTest
{
    public partial class AboutPage : PhoneApplicationPage
    {
        // Constructor
        public AboutPage()
        {
            InitializeComponent();

            // Navigation waits until the out-animation has finished, in AboutOut_Completed.
            AboutOut.Completed += new EventHandler(AboutOut_Completed);
        }

        private void AboutOut_Completed(object sender, EventArgs e)
        {
            // Annoying bug prevention crud
            if (nextPage == null)
            {
                // A null nextPage marks an exit started by the back key, so the page returns to
                // the previous entry instead of navigating forward.
                NavigationService.GoBack();
                return;
            }

            NavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
        }

        private void searchMarketplaceButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceSearchTask mpt = new MarketplaceSearchTask();
            mpt.SearchTerms = "Lorverex";
            mpt.Show();
        }

        private void sendEmailButton_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.Subject = "Name My Tune feedback";
            emailComposeTask.To = "feedback@mail.example";

            emailComposeTask.Show();
        }

        private void reviewButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask writeReview = new MarketplaceReviewTask();
            writeReview.Show();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            AboutIn.Begin();
        }

        // We need to use backbutton animation because the back button actually goes to this page
        string nextPage = "";
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            nextPage = null;
            AboutOut.Begin();
            // Cancelling the default back navigation keeps the page on screen while AboutOut runs;
            // AboutOut_Completed then calls GoBack.
            e.Cancel = true;
        }
    }
}
