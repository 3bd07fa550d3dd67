/*
 * Fills the proxy mode, server, user name and password fields from SettingsContext when the
 * control is built, and stores all four back when the mouse-up handler runs.
 */
using com.rational.ag.loader.settings;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class SettingsNetwork : UserControl
    {
        public SettingsNetwork()
        {
            this.InitializeComponent();
            // proxyMode is stored as text and used directly as the combo box index, so int.Parse
            // throws if the setting is missing or not a number, and the control is not built.
            this.valueProxyMode.SelectedIndex = int.Parse(SettingsContext.get("proxyMode"));
            this.valueProxyServer.Text = SettingsContext.get("proxyServer");
            this.valueProxyUsername.Text = SettingsContext.get("proxyUsername");
            this.valueProxyPassword.Password = SettingsContext.get("proxyPassword");
        }

        private void contentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // empty fields are stored as missing, as HttpConnection reads them
            SettingsContext.set("proxyMode", this.valueProxyMode.SelectedIndex.ToString());
            SettingsContext.set("proxyServer", this.valueProxyServer.Text == "" ? null : this.valueProxyServer.Text);
            SettingsContext.set("proxyUsername", this.valueProxyUsername.Text == "" ? null : this.valueProxyUsername.Text);
            SettingsContext.set("proxyPassword", this.valueProxyPassword.Password == "" ? null : this.valueProxyPassword.Password);
        }
    }
}
