/*
 * Hosts one settings page at a time in contentGrid and replaces whatever page was shown before. On
 * load it shows the general page. A navigation item's Uid then picks the general, network or
 * service page, and each switch clears the grid before adding a new, stretched page instance. The
 * header's close event closes the window.
 */
using com.rational.ag.loader.settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace com.rational.ag.loader
{
    //===================
    // WINDOW CLASS
    //===================
    public partial class MainSettings : System.Windows.Window
    {
        public MainSettings()
        {
            this.InitializeComponent();
        }

        private void MainSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps the grid at one child, so the new page does not stack over an
            // earlier one.
            this.clearControls();
            controls.SettingsGeneral settingsGeneral = new controls.SettingsGeneral();

            // Stretching in both directions makes the page fill the grid cell rather than sizing
            // to its content.
            settingsGeneral.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            settingsGeneral.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            contentGrid.Children.Add(settingsGeneral);
        }

        private void clearControls()
        {
            contentGrid.Children.Clear();
        }

        private void navigationSelected(object sender, EventArgs e)
        {
            // The sender must be a RATIONALNavigationItem, or the cast throws
            // InvalidCastException. Uids other than "1", "2" and "3" match no branch, so the
            // current page stays.
            com.rational.ag.controls.RATIONALNavigationItem item = (com.rational.ag.controls.RATIONALNavigationItem)sender;

            if (item.Uid.Equals("1"))
            {
                this.clearControls();
                // Each selection builds a new page instance, so state held by the previous
                // instance is not carried over.
                controls.SettingsGeneral settingsGeneral = new controls.SettingsGeneral();
                settingsGeneral.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                settingsGeneral.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                contentGrid.Children.Add(settingsGeneral);
            }
            else if (item.Uid.Equals("2"))
            {
                this.clearControls();
                controls.SettingsNetwork settingsNetwork = new controls.SettingsNetwork();
                settingsNetwork.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                settingsNetwork.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                contentGrid.Children.Add(settingsNetwork);
            }
            else if (item.Uid.Equals("3"))
            {
                this.clearControls();
                controls.SettingsService settingsService = new controls.SettingsService();
                settingsService.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                settingsService.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                contentGrid.Children.Add(settingsService);
            }
        }

        private void settingsHeader_closeEvent(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
