// Stand-in for the maker's RATIONAL-Controls library, which cannot be had: plain WPF controls
// with only the members that the loader's windows and screens use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace com.rational.ag.controls {
	// **********************************************************************************************
	//
	//  Window header with a title and a close button
	//
	// **********************************************************************************************
	public class RATIONALHeader : DockPanel {
		public event EventHandler closeEvent;

		private readonly TextBlock title = new TextBlock { Margin = new Thickness(10, 6, 10, 6) };

		public RATIONALHeader() {
			Button close = new Button { Content = "X", Width = 30 };
			close.Click += delegate(object sender, RoutedEventArgs e) {
				if(closeEvent != null) {
					closeEvent(this, e);
				}
			};
			DockPanel.SetDock(close, Dock.Right);
			Children.Add(close);
			Children.Add(title);
		}

		public string Title {
			get { return title.Text; }
			set { title.Text = value; }
		}
	}

	public class RATIONALHeaderFixed : RATIONALHeader {
	}

	// **********************************************************************************************
	//
	//  Progress displays (0 to 100)
	//
	// **********************************************************************************************
	public class RATIONALProgressBar : ProgressBar {
	}

	public class RATIONALDonut : ProgressBar {
		public double Percentage {
			get { return Value; }
			set { Value = value; }
		}
	}

	// **********************************************************************************************
	//
	//  Navigation: raises ItemSelected with the clicked item as sender
	//
	// **********************************************************************************************
	public class RATIONALNavigation : StackPanel {
		public event EventHandler ItemSelected;

		internal void select(RATIONALNavigationItem item, EventArgs e) {
			if(ItemSelected != null) {
				ItemSelected(item, e);
			}
		}
	}

	public class RATIONALNavigationItem : Label {
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonUp(e);
			RATIONALNavigation navigation = Parent as RATIONALNavigation;
			if(navigation != null) {
				navigation.select(this, e);
			}
		}
	}

	// **********************************************************************************************
	//
	//  Button with a caption; it leaves the mouse events to the handlers of the screens
	//
	// **********************************************************************************************
	public class RATIONALButton : Label {
		public RATIONALButton() {
			Cursor = Cursors.Hand;
			Background = Brushes.LightGray;
		}
	}

	// **********************************************************************************************
	//
	//  Panel with a text and an image
	//
	// **********************************************************************************************
	public class RATIONALPanel : StackPanel {
		private readonly TextBlock text = new TextBlock();
		private readonly Image image = new Image();

		public RATIONALPanel() {
			Children.Add(text);
			Children.Add(image);
		}

		public string Text {
			get { return text.Text; }
			set { text.Text = value; }
		}

		public ImageSource Image {
			get { return image.Source; }
			set { image.Source = value; }
		}
	}
}
