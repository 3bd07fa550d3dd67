/*
 * Prompt screen for an available software update. show fills in the version, formatted size,
 * creation date and an optional image. The two buttons raise startSoftwareUpdate and showSettings
 * for the hosting window to handle.
 */
using com.rational.ag.loader.entities;
using com.rational.ag.loader.io;
using com.rational.ag.loader.language;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.rational.ag.loader.controls {

    public partial class UpdateSoftware : UserControl {

        // event
        public event EventHandler startSoftwareUpdate;
        public event EventHandler showSettings;

        // private
        private SoftwareUpdate update = null;

        public UpdateSoftware() {
            InitializeComponent();
        }

        public void show(SoftwareUpdate update) {
            valueUpdateVersion.Content = update.number;
            valueUpdateSize.Content = FileSystem.createFormattedByteString(update.size);
            try {
                // If created does not parse, the exception is swallowed and both the date and the
                // image keep their previous values, because the image assignment sits inside the
                // same try.
                DateTime date = DateTime.Parse(update.created);
                valueUpdateCreated.Content = date.ToString("dd.MM.yyy");
                if (update.descriptionImage != null) {
                    contentPanel.Image = update.descriptionImage;
                }
            } catch (Exception) {
                // empty
            }

            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        // event
        private void contentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Raised only when a handler is subscribed; the mouse event args are passed on as the
            // EventArgs.
            if (startSoftwareUpdate != null) {
                startSoftwareUpdate(this, e);
            }
        }

        // event
        private void RATIONALButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (showSettings != null) {
                showSettings(this, e);
            }
        }
    }
}
