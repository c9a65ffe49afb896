// Stand-in for Microsoft's ad control (Microsoft.Advertising): there is no ad service, so it reports an error once its page has loaded.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public AdControl()
        {
            Loaded += OnLoaded;
        }

        public event EventHandler<AdErrorEventArgs> ErrorOccurred;

        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new AdErrorEventArgs { Error = new Exception("no ad service") });
            }
        }
    }
}
