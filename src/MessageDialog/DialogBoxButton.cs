using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageDialog
{
    /// <summary>
    /// Specifies which buttons should be displayed on a dialog box.
    /// OK - OK button only
    /// Cancel - Cancel button only
    /// OKCancel - OK and Cancel buttons
    /// Yes - Yes button only
    /// No - No button only
    /// YesNo - Yes and No buttons
    /// </summary>
    [Flags]
    public enum DialogBoxButton : int
    {
        /// <summary>
        /// Each single button has its own bit, so OKCancel is 3 and YesNo is 12; test one with
        /// (value &amp; OK) != 0.
        /// </summary>
        OK = 0x1,
        Cancel = 0x2,
        OKCancel = OK | Cancel,
        Yes = 0x4,
        No = 0x8,
        YesNo = Yes | No,
    }
}
