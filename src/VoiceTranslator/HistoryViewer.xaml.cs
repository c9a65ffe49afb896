using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace VoiceTranslator
{
    public partial class HistoryViewer : PhoneApplicationPage
    {
        /// <summary>
        /// Nothing here fills historyList; its items must expose Time, OSample and TSample.
        /// </summary>
        public HistoryViewer()
        {
            InitializeComponent();
        }
    }
}
