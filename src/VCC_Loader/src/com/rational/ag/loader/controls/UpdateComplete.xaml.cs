/*
 * Completion panel that shows the installed update's number and, when present, its description
 * image. One button raises showSettings for the owner, and a hyperlink opens a fixed web address
 * through the shell.
 */
using com.rational.ag.loader.entities;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class UpdateComplete : UserControl
    {
        private SoftwareUpdate update;
        public event EventHandler showSettings;

        public UpdateComplete()
        {
            this.InitializeComponent();
        }

        public void show(SoftwareUpdate update)
        {
            this.contentPanel.Text = update.number;
            try
            {
                // The image is set only when one exists. Any exception while assigning it is
                // swallowed, so the panel still shows the number text.
                if (update.descriptionImage != null)
                {
                    this.contentPanel.Image = update.descriptionImage;
                }
            }
            catch (Exception) { }
            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void RATIONALButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is raised only when a listener is attached; the press args are forwarded
            // as-is.
            if (this.showSettings != null)
            {
                this.showSettings(this, e);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start with a web address hands it to the system's default handler. A
                // failure is only written to the console, so the user sees no message.
                System.Diagnostics.Process.Start("http://www.manufacturer.example");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
