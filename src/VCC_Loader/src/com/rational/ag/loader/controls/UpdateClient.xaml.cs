/*
 * Fills the client-update panel from a SoftwareUpdate and then makes it visible. It shows the
 * version number, the creation text and the size formatted through FileSystem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.io;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class UpdateClient : UserControl
    {
        private SoftwareUpdate update;

        public UpdateClient()
        {
            this.InitializeComponent();
        }

        public void show(SoftwareUpdate update)
        {
            valueUpdateVersion.Content = update.number;
            valueUpdateCreated.Content = update.created;
            valueUpdateSize.Content = FileSystem.createFormattedByteString(update.size);
            try
            {
                // If created parses as a date, it is shown again in the dd.MM.yyy pattern. If
                // parsing fails, the raw string set just above stays on the label.
                DateTime updateCreated = DateTime.Parse(update.created);
                valueUpdateCreated.Content = updateCreated.ToString("dd.MM.yyy");
            }
            catch (Exception) { }
            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
