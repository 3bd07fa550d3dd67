/*
 * Update error panel whose single button raises restartUpdate so the owner can retry; showError
 * only makes it visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class ErrorUpdate : UserControl
    {
        public event EventHandler restartUpdate;

        public ErrorUpdate()
        {
            this.InitializeComponent();
        }

        public void showError()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void contentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The event is skipped when no listener is attached, and the click args are forwarded
            // unchanged.
            if (this.restartUpdate != null)
            {
                this.restartUpdate(this, e);
            }
        }
    }
}
