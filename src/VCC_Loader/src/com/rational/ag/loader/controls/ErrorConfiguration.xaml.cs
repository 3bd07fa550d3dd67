/*
 * Shows the configuration error panel and lets the user pick a replacement .ini file through a
 * Windows Forms file dialog. Once a file is chosen, it is loaded into SettingsContext and
 * restartUpdate is raised so the owner can run the update again.
 */
using com.rational.ag.loader.io;
using com.rational.ag.loader.language;
using com.rational.ag.loader.settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Forms;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class ErrorConfiguration : System.Windows.Controls.UserControl
    {
        public event EventHandler restartUpdate;

        public ErrorConfiguration()
        {
            this.InitializeComponent();
        }

        public void showError()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void contentButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.DefaultExt = ".ini";
            open.Filter = "Configuration file (.ini)|*.ini";
            // If the dialog is cancelled, the settings stay unchanged and no event is raised.
            if(open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SettingsContext.loadConfigurationFile(open.FileName);
                // The null check covers the case where no handler is attached; the mouse event
                // args are passed on as the event args.
                if (this.restartUpdate != null)
                {
                    this.restartUpdate(this, e);
                }
            }
        }
    }
}
