// Stand-in for Wpf.Ui.Controls.Flyout (package WPF-UI, not served here): its content shown in a popup
// next to the flyout while IsOpen; closes when the user clicks elsewhere.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Wpf.Ui.Controls
{
    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register(
            nameof(Placement), typeof(PlacementMode), typeof(Flyout), new PropertyMetadata(PlacementMode.Top));

        public Flyout()
        {
            var popup = new Popup { StaysOpen = false, AllowsTransparency = true, PlacementTarget = this };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup.SetBinding(Popup.PlacementProperty, new Binding(nameof(Placement)) { Source = this });
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
            popup.Child = new Card { Padding = new Thickness(4), Content = presenter };

            var template = new ControlTemplate(typeof(Flyout)) { VisualTree = new FrameworkElementFactory(typeof(Grid)) };
            Template = template;
            Popup = popup;
            Loaded += (s, e) => AddLogicalChild(popup);
        }

        private Popup Popup { get; }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public PlacementMode Placement
        {
            get => (PlacementMode)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }
    }
}
