/*
 * Update-check panel with no actions of its own; show only switches it to visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class UpdateCheck : UserControl
    {
        public UpdateCheck()
        {
            this.InitializeComponent();
        }

        public void show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
