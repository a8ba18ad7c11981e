/*
 * Exposes the application status Model's State for binding. It raises PropertyChanged for State
 * whenever the model's state changes, while the base view model holds the download progress.
 */
namespace Most.Background.Application
{
  public class ViewModel : Background.ViewModel
  {
    protected Model status;
    public ViewModel(Application.Model status, Background.Model downloadProgress)
    {
      this.Model = downloadProgress;
      this.Status = status;
    }
    /// <summary>
    /// Setting a different model moves the StateChanged subscription from the old model to the new
    /// one. Setting the same instance does nothing, so the handler is never attached twice.
    /// </summary>
    protected Model Status
    {
      get
      {
        return this.status;
      }
      set
      {
        if (this.status != value)
        {
          this.Unsubscribe(this.status);
          this.status = value;
          this.Subscribe(this.status);
        }
      }
    }
    protected virtual void Subscribe(Model status)
    {
      if (status != null)
      {
        status.StateChanged += this.OnStateChanged;
      }
    }
    protected virtual void Unsubscribe(Model status)
    {
      if (status != null)
      {
        status.StateChanged -= this.OnStateChanged;
      }
    }
    /// <summary>
    /// Returns Unknown when no status model is set.
    /// </summary>
    public Model.States State
    {
      get
      {
        return this.status?.State ?? Background.Application.Model.States.Unknown;
      }
    }
    private void OnStateChanged(object sender, Model.States e)
    {
      this.OnPropertyChanged("State");
    }
  }
}
