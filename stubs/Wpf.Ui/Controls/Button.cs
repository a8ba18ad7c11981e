// Stand-in for Wpf.Ui.Controls.Button (package WPF-UI, not served here): a plain WPF button.
namespace Wpf.Ui.Controls
{
    public class Button : System.Windows.Controls.Button
    {
    }
}
