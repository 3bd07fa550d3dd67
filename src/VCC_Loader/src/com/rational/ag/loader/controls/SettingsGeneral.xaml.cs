/*
 * Loads the clientLanguage setting into a text field when the control is built, and writes the
 * field's text back through SettingsContext.set when the mouse-up handler runs.
 */
using com.rational.ag.loader.settings;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class SettingsGeneral : UserControl
    {
        public SettingsGeneral()
        {
            this.InitializeComponent();
            this.valueLanguage.Text = SettingsContext.get("clientLanguage");
        }

        private void contentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SettingsContext.set("clientLanguage", this.valueLanguage.Text);
        }
    }
}
