/*
 * Raises ContainerChanged on the application's dispatcher, or defers it while suspended. Nested
 * Suspend calls are counted, and the Resume that brings the count back to zero raises one event if
 * any changes arrived in the meantime.
 */
using System.Windows;

namespace Talritra.Application
{
  public class ContainerChangedNotifier : INotifyContainerChanged
  {
    #region content
    public event NotifyContainerChangedEventHandler ContainerChanged;
    #endregion
    #region control
    int counter = 0;
    bool hasChanging = false;
    bool IsSuspended => counter > 0;

    public void Suspend()
    {
      ++counter;
    }
    public void Resume()
    {
      --counter;
      if (!IsSuspended && hasChanging)
      {
        hasChanging = false;
        NotifyContainerChanged();
      }
    }
    #endregion

    public void NotifyContainerChanged()
    {
      if (!IsSuspended)
      {
        // With no current WPF application the event is dropped and hasChanging stays unset; Invoke
        // waits until the handlers have run.
        System.Windows.Application.Current?.Dispatcher.Invoke(() => ContainerChanged?.Invoke());
      }
      else
      {
        hasChanging = true;
      }
    }
  }
}
