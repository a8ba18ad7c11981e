/*
 * Holds the options model and the current WPF window, and raises WindowChanged with the
 * application as the sender whenever a different window, including null, is assigned.
 */
using System;
using System.Windows;

namespace Talritra.Application.Model
{
  public class MainWindow
  {
    public MainWindowOptions Model { get; set; } = new MainWindowOptions();
    Window window;
    public Window Window 
    {
      get => window;
      set
      {
        if (window != value)
        {
          window = value;
          WindowChanged?.Invoke(System.Windows.Application.Current, value);
        }
      }
    }
    public event EventHandler<Window> WindowChanged;
  }
}
