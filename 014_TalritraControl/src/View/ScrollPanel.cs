/*
 * Scroll viewer that publishes whether content can still scroll right or down, recomputed on every
 * scroll change. On load it paints a Rectangle from its template with the panel's Background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Talritra.Control.View {
	public class ScrollPanel : ScrollViewer {
		
		public static readonly DependencyProperty IsHorizontalRightEnabledProperty;
		public static readonly DependencyProperty IsVerticalDownEnabledProperty;
		
		static ScrollPanel() {
			IsHorizontalRightEnabledProperty = DependencyProperty.Register("IsHorizontalRightEnabled", typeof(bool), typeof (ScrollPanel));
			IsVerticalDownEnabledProperty = DependencyProperty.Register("IsVerticalDownEnabled", typeof(bool), typeof(ScrollPanel));
		}


		public ScrollPanel() {
			Loaded += OnLoaded;
		}
	
		public object IsHorizontalRightEnabled {
			get { return this.GetValue(IsHorizontalRightEnabledProperty); }
			set { this.SetValue(IsHorizontalRightEnabledProperty, value); }
		}
		
		public object IsVerticalDownEnabled {
			get { return this.GetValue(IsVerticalDownEnabledProperty); }
			set { this.SetValue(IsVerticalDownEnabledProperty, value); }
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			for (int i = 0; i < VisualChildrenCount; i++) {
				// Only the first Grid among the visual children is searched, and only its first
				// Rectangle child is filled.
				if (GetVisualChild(i) is Grid grid) {
					foreach (UIElement child in grid.Children) {
						if (child is Rectangle rect) {
							rect.Fill = Background;
							break;
						}
					}
					break;
				}
			}
		}
		
		protected override void OnScrollChanged(ScrollChangedEventArgs e) {
			base.OnScrollChanged(e);
			
			// A flag is false only when the offset equals the scrollable extent: with
			// ScrollableWidth 200, offset 150 gives true and offset 200 gives false. Content that
			// fits has both values at 0, so the flag is false.
			IsHorizontalRightEnabled = !(ContentHorizontalOffset == ScrollableWidth);
			IsVerticalDownEnabled = !(ContentVerticalOffset == ScrollableHeight);
		}
	}
}
