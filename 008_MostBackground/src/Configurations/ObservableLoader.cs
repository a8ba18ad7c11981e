/*
 * Re-raises the worker's RunWorkerCompleted as Completed, with this loader as the sender, so
 * callers never touch the worker.
 */
using System;
using System.ComponentModel;

namespace Most.Background.Configurations
{
  public class ObservableLoader : Loader
  {
    public event EventHandler<RunWorkerCompletedEventArgs> Completed;
    public ObservableLoader()
      : base()
    {
      this.Instance.RunWorkerCompleted += (s, e) => { this.Completed?.Invoke(this, e); };
    }
  }
}
