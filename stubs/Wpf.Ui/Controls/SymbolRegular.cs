// Stand-in for Wpf.Ui.Controls.SymbolRegular (package WPF-UI, not served here): only the symbols 018_MostUI
// names; each value is the glyph's code point in the "Segoe MDL2 Assets" font.
namespace Wpf.Ui.Controls
{
    public enum SymbolRegular
    {
        Empty = 0x0000,
        Play24 = 0xE768,
        Pause24 = 0xE769,
        Open24 = 0xE8A7,
        Speaker024 = 0xE992,
        Speaker124 = 0xE993,
        Speaker224 = 0xE995,
    }
}
