using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;

namespace MessageDialog
{
    public partial class MessageDialog : UserControl
    {
        /// <summary>
        /// Created anew by each Show with a positive timeout, which stops the one before, and
        /// stopped by Hide.
        /// </summary>
        private DispatcherTimer hideTimer;
        private Grid layoutRoot;
        /// <summary>
        /// May be null, in which case the application bar is left untouched.
        /// </summary>
        private IApplicationBar appBar;
        /// <summary>
        /// Result passed to OnHide when the timer, not a button, closes the dialog.
        /// </summary>
        private MessageBoxResult defaultResult;

		/// <summary>
		/// User result event handler
		/// </summary>
		/// <param name="Result">Selected button result</param>
        public delegate void MessageDialogEventHandler(MessageBoxResult Result);

		/// <summary>
		/// Called when the user dismisses the dialog
		/// </summary>
		public event MessageDialogEventHandler OnHide;

        /// <summary>
		/// Creates a new MessageDialog
		/// </summary>
		public MessageDialog()
		{
			this.InitializeComponent();
            // Keeps keyboard focus cycling among the dialog's own buttons.
            this.TabNavigation = System.Windows.Input.KeyboardNavigationMode.Cycle;

            // Click handlers are attached only at run time, so the designer never raises OnHide.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.OkButton.Click += new RoutedEventHandler(Buttons_Click);
                this.CancelButton.Click += new RoutedEventHandler(Buttons_Click);
                this.YesButton.Click += new RoutedEventHandler(Buttons_Click);
                this.NoButton.Click += new RoutedEventHandler(Buttons_Click);
            }
        }

		/// <summary>
		/// Displays the dialog
		/// </summary>
		/// <param name="LayoutRoot">Container layout that the dialog will be displayed in (cannot be null)</param>
		/// <param name="AppBar">Application bar that is hidden while the dialog is shown</param>
		/// <param name="Msg">Message text</param>
		/// <param name="Timeout">Timeout in seconds (press any button to cancel)</param>
		/// <param name="Buttons">The buttons to display</param>
		/// <param name="DefaultResult">The result to provide if the dialog is closed by the timeout</param>
		public virtual void Show(Grid LayoutRoot, IApplicationBar AppBar, String Msg = "", Int32 Timeout = 0, DialogBoxButton Buttons = DialogBoxButton.OK, MessageBoxResult DefaultResult = System.Windows.MessageBoxResult.Cancel)
        {
            // Buttons is a flag set: each button in it is shown, and each button missing from it is
            // collapsed.
            OkButton.Visibility = (Buttons & DialogBoxButton.OK) == 0 ? Visibility.Collapsed : Visibility.Visible;
            CancelButton.Visibility = (Buttons & DialogBoxButton.Cancel) == 0 ? Visibility.Collapsed : Visibility.Visible;
            YesButton.Visibility = (Buttons & DialogBoxButton.Yes) == 0 ? Visibility.Collapsed : Visibility.Visible;
            NoButton.Visibility = (Buttons & DialogBoxButton.No) == 0 ? Visibility.Collapsed : Visibility.Visible;

            // Store a reference to the layout root
            layoutRoot = LayoutRoot;

            // Blocks taps on the page beneath while the dialog is open; Hide restores it. A null
            // LayoutRoot throws here.
            layoutRoot.IsHitTestVisible = false;

            appBar = AppBar;
            if (appBar != null) appBar.IsVisible = false;

            defaultResult = DefaultResult;

            // Display the control
            PopupBox.IsOpen = true;

            // Set the text of the message
            TextMessage.Text = Msg;

            // Setup the timer for the dialog
            if (Timeout > 0)
            {
                // A timeout of zero or less starts no timer, so only a button press closes the
                // dialog.
                if (hideTimer != null) hideTimer.Stop();
                hideTimer = new DispatcherTimer();
                hideTimer.Interval = TimeSpan.FromSeconds(Timeout);
                // Hide stops this timer, so the tick fires once and reports defaultResult rather
                // than a button result.
                hideTimer.Tick += (_, __) => { Hide(); if (OnHide != null) OnHide(defaultResult); };
                hideTimer.Start();
            }

        }

		/// <summary>
		/// Programmaticlly hides the dialog
		/// </summary>
		public void Hide()
		{
			// Close the control
            if ( PopupBox.IsOpen )
            {
			// Runs only while the popup is open, so a second Hide call changes nothing.
			if (hideTimer != null) hideTimer.Stop();

            if (layoutRoot != null) layoutRoot.IsHitTestVisible = true;

            if (appBar != null) appBar.IsVisible = true;

            PopupBox.IsOpen = false;
            }
        }

		/// <summary>
		/// Sets the message string
		/// (Set only)
		/// </summary>
		public String Message { set { TextMessage.Text = value; } }

		/// <summary>
		/// Hides first, so the page is usable again before OnHide runs. A null sender hides the
		/// dialog without raising OnHide.
		/// </summary>
		void Buttons_Click(object sender, RoutedEventArgs e)
		{
			// Hide the dialog
			Hide();

			// Handle any event handler registered
            if (sender != null && OnHide != null)
            {
                // Stays None when the sender is not one of the four buttons.
                MessageBoxResult rslt = MessageBoxResult.None;

                Button btn = sender as Button;
                if (btn == OkButton) rslt = MessageBoxResult.OK;
                else if (btn == CancelButton) rslt = MessageBoxResult.Cancel;
                else if (btn == YesButton) rslt = MessageBoxResult.Yes;
                else if (btn == NoButton) rslt = MessageBoxResult.No;

                OnHide(rslt);
            }
        }

    }
}
