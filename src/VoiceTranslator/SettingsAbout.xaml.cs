/*
 * Code-behind for an about page whose three button handlers each launch a phone task: the browser
 * on a support thread, the store review page for this app, and a store search limited to
 * applications. Each handler swallows any exception from building or showing its task, so a failed
 * launch leaves the page as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace VoiceTranslator
{
    public partial class SettingsAbout : PhoneApplicationPage
    {
        public SettingsAbout()
        {
            InitializeComponent();
        }

        private void supportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                // UriKind.Absolute makes the Uri constructor reject a relative string, and that
                // error is also swallowed by the empty catch.
                webBrowserTask.Uri = new Uri("http://support.example/showthread.php?t=1", UriKind.Absolute);
                webBrowserTask.Show();
            }
            catch { }
        }

        private void voteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarketplaceReviewTask reviewtask = new MarketplaceReviewTask();
                reviewtask.Show();
            }
            catch { }
        }

        private void otherButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarketplaceSearchTask marketplaceSearchTask = new MarketplaceSearchTask();
                marketplaceSearchTask.SearchTerms = "DrariLin";
                marketplaceSearchTask.ContentType = MarketplaceContentType.Applications;
                marketplaceSearchTask.Show();
            }
            catch { }
        }
    }
}
