/*
 * Re-raises the worker's RunWorkerCompleted as Completed, with this updater as the sender, so
 * callers never touch the worker.
 */
using System;
using System.ComponentModel;

namespace Most.Background.Configurations
{
  public class ObservableUpdater : Updater
  {
    public event EventHandler<RunWorkerCompletedEventArgs> Completed;
    public ObservableUpdater()
      : base()
    {
      this.Instance.RunWorkerCompleted += (s, e) => { this.Completed?.Invoke(this, e); };
    }
  }
}
