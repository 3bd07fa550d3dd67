/*
 * Ticks the debug box when the first stored software entry is on the debug channel, and on
 * mouse-up calls SettingsContext to switch to debug or release mode.
 */
using com.rational.ag.loader.settings;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class SettingsService : UserControl
    {
        public SettingsService()
        {
            this.InitializeComponent();
            // Count is checked first so that an empty software list leaves the box unticked
            // instead of failing on index 0.
            if (SettingsContext.getSoftware().Count > 0 && "debug".Equals(SettingsContext.getSoftware()[0].channel))
            {
                this.valueDebug.IsChecked = true;
            }
        }

        private void contentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.valueDebug.IsChecked == true)
            {
                SettingsContext.enableDebugMode();
            }
            else
            {
                SettingsContext.enableReleaseMode();
            }
        }
    }
}
