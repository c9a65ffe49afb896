using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace VoiceTranslator
{
    public partial class HistoryViewer : PhoneApplicationPage
    {
        /// <summary>
        /// Shows the saved history; its items expose Time, OSample and TSample. The history loads
        /// on a worker and stays null until then.
        /// </summary>
        public HistoryViewer()
        {
            InitializeComponent();
            if (AppSettings.history != null)
                historyList.ItemsSource = AppSettings.history;
        }
    }
}
