// Stand-in for the phone's launchers (Microsoft.Phone.Tasks): Show reports the launch to the host.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications = 1,
        Music = 2
    }

    public class MarketplaceReviewTask
    {
        /// <summary>
        /// Show here only reports to the host and returns. On the phone the launcher takes over
        /// from the app.
        /// </summary>
        public void Show()
        {
            WindowsPhone.Phone.Report("MarketplaceReviewTask");
        }
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string ContentIdentifier { get; set; }

        public void Show()
        {
            WindowsPhone.Phone.Report("MarketplaceDetailTask " + ContentType + " " + ContentIdentifier);
        }
    }

    public class MarketplaceSearchTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string SearchTerms { get; set; }

        public void Show()
        {
            WindowsPhone.Phone.Report("MarketplaceSearchTask " + ContentType + " " + SearchTerms);
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            WindowsPhone.Phone.Report("WebBrowserTask " + Uri.OriginalString);
        }
    }
}
