using System.Windows.Controls;

namespace Most.UI.Helpers.Holiday.Decorators.ProtectorsDay;

public partial class MainDecorator : UserControl
{
    /// <summary>
    /// This code-behind only builds the XAML and holds no animation state.
    /// </summary>
    public MainDecorator()
    {
        InitializeComponent();
    }
}
