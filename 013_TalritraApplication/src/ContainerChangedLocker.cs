/*
 * Suspends a notifier's change events for the span of a using block and resumes them on Dispose; a
 * null notifier is ignored.
 */
using System;

namespace Talritra.Application
{
  public class ContainerChangedLocker : IDisposable
  {
    INotifyContainerChanged notifier;

    public ContainerChangedLocker(INotifyContainerChanged notifier)
    {
      this.notifier = notifier;
      notifier?.Suspend();
    }

    public void Dispose()
    {
      notifier?.Resume();
    }
  }
}
