/*
 * Window bindings that can also show and hide an element in the current application's message box
 * area.
 */
using System.Windows;
namespace Talritra.Application.Handler
{
    public class WindowHandler : WindowBindings
    {
        public override void Dispose()
            => base.Dispose();

        public void Show(UIElement messageBox)
            => _currentApp.MessageBox.Show(messageBox);

        public void Hide()
            => _currentApp.MessageBox.Hide();
    }
}
