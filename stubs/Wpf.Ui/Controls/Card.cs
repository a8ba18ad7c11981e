// Stand-in for Wpf.Ui.Controls.Card (package WPF-UI, not served here): a bordered panel around its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    public class Card : ContentControl
    {
        public Card()
        {
            // These brushes are fixed here, while WPF-UI's Card takes its background and border
            // from its theme's resources.
            Background = new SolidColorBrush(Color.FromArgb(0xB0, 0x20, 0x20, 0x20));
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            BorderThickness = new Thickness(1);
            Template = CreateTemplate();
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(Card)) { VisualTree = border };
        }
    }
}
