/*
 * Not-found error panel with no actions of its own; showError only switches it to visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class ErrorNotFound : UserControl
    {
        public ErrorNotFound()
        {
            this.InitializeComponent();
        }

        public void showError()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
