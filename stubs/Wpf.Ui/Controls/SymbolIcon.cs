// Stand-in for Wpf.Ui.Controls.SymbolIcon (package WPF-UI, not served here): a text glyph showing Symbol.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    public class SymbolIcon : TextBlock
    {
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
            nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
            new PropertyMetadata(SymbolRegular.Empty, (d, e) => ((SymbolIcon)d).UpdateGlyph()));

        public SymbolIcon()
        {
            // WPF-UI's SymbolIcon uses its bundled Fluent System Icons font, while this stub uses
            // Segoe MDL2 Assets.
            FontFamily = new FontFamily("Segoe MDL2 Assets");
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }

        private void UpdateGlyph()
        {
            Text = Symbol == SymbolRegular.Empty ? string.Empty : ((char)(int)Symbol).ToString();
        }
    }
}
