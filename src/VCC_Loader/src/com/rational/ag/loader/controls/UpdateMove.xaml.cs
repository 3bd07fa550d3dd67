/*
 * Screen shown while downloaded files are moved into place; show only stores the update and makes
 * the control visible.
 */
using com.rational.ag.loader.entities;
using com.rational.ag.loader.language;
using System.Windows.Controls;

namespace com.rational.ag.loader.controls {

    public partial class UpdateMove : UserControl {

        // private
        private SoftwareUpdate update = null;

        public UpdateMove() {
            InitializeComponent();
        }

        public void show(SoftwareUpdate update) {
            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
