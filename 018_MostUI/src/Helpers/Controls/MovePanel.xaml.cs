/*
 * Lets the user move the host window by dragging this control with the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Most.UI.Helpers.Controls
{
    /// <summary>
    /// Логика взаимодействия для MovePanel.xaml
    /// </summary>
    public partial class MovePanel : UserControl
    {
        public MovePanel()
        {
            InitializeComponent();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GetWindow yields null when the control is not inside a window, so the press is then
            // ignored.
            Window.GetWindow(this)?.DragMove();
        }
    }
}
