/*
 * Shows a message inside the main window by swapping the window's content. Show wraps the current
 * content, a half-transparent black overlay and the message in a Grid that keeps the original
 * content in Tag, and Hide unwraps one level. Both do nothing while no window is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Talritra.Application.Model
{
  public class MessageBox
  {
    CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();
    
    public void Show(UIElement messageBox)
    {
      if (_currentApp.MainWindow.Window != null)
      {
        var content = _currentApp.MainWindow.Window.Content as UIElement;

        // Content is cleared first so the old element is detached from the window before it
        // becomes a Grid child, since an element can have only one parent.
        _currentApp.MainWindow.Window.Content = null;
        _currentApp.MainWindow.Window.Content = GenerateDecorator(content, messageBox);

        CommandManager.InvalidateRequerySuggested();
      }
    }

    public void Hide()
    {
      if (_currentApp.MainWindow.Window != null)
      {
        var content = _currentApp.MainWindow.Window.Content;

        _currentApp.MainWindow.Window.Content = null;
        _currentApp.MainWindow.Window.Content = DestroyDecorator(content);
      }
    }

    object GenerateDecorator(UIElement content, UIElement messageBox)
    {
      var decorator = new Canvas
      {
        Background = Brushes.Black,
        Opacity = 0.5,
        OpacityMask = Brushes.Black
      };

      return new Grid
      {
        Tag = content,
        Children = { content, decorator, messageBox }
      };
    }

    object DestroyDecorator(object content)
    {
      // Only a Grid with a Tag is unwrapped; clearing its children frees the original content so
      // it can go back into the window.
      if (content is Grid decoratorContainer && decoratorContainer.Tag != null)
      {
        decoratorContainer.Children.Clear();

        content = decoratorContainer.Tag;
      }

      return content;
    }
  }
}
