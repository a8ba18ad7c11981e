/*
 * Downloads a required application upgrade on a background worker. Status receives the application
 * state, and the shared Background.Model carries progress and errors. Run stores the status, then
 * starts the base downloader with the progress model. OnWork clears the previous error, marks the
 * work prolonged, sets Downloading and stores the boolean from Download. OnCompleted turns that
 * boolean into the final state.
 */
using System;
using System.ComponentModel;

using Talritra;

using Most.Configuration;
using Most.Web;

namespace Most.Background.Application
{
  public class Downloader : Background.Downloader
  {
    protected Model Status;
    public Downloader()
      : base("Application.Downloader")
    {
    }
    public void Run(Model status, Background.Model model)
    {
      this.Status = status;
      this.Run(model);
    }

    protected override void OnWork(Object sender, DoWorkEventArgs e)
    {
      this.Model.Error = null;
      this.Model.IsProlonged = true;

      this.Status.State = Background.Application.Model.States.Downloading;

      using (var buffered = new Talritra.AppLogger.Buffered())
      {
        e.Result = this.Download();
        e.Cancel = base.IsCancelled;
      }
    }
    protected override void OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      this.Status.State = this.State(e);
    }

    /// <summary>
    /// Clears the stored upgrade data, then generates transactions from the current app's upgrade
    /// using the worker's cancellation token and executes them. CheckCancel runs between these
    /// steps. Any exception is wrapped in DownloadFailed with the host cache URL, logged, kept in
    /// Model.Error, and makes the result false.
    /// </summary>
    private Boolean Download()
    {
      Boolean isDownloaded = false;

      try
      {
        Logger.Log("[Download upgrade]");

        this.CheckCancel();

        Configuration.Storage.Raw.Storage.Upgrade.Clear();

        this.CheckCancel();

        var transactions = Most.Engine.Factory.Model.Upgrade.Transactions.Generate(base._currentApp.Upgrade, base.Cancellation.Token);

        this.Execute(transactions, false);

        isDownloaded = true;
      }
      catch (Exception any)
      {
        this.Model.Error = new DownloadFailed(Host.Cache.Url, any);
        Logger.Log(this.Model.Error);

        isDownloaded = false;
      }
      return isDownloaded;
    }

    /// <summary>
    /// The checks run in order: cancellation gives Done, an internet error wins over a failed
    /// result, and only a successful result gives Downloaded.
    /// </summary>
    protected Model.States State(RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        return Background.Application.Model.States.Done;
      }

      if (this.Model.IsInternetError)
      {
        return Background.Application.Model.States.InternetError;
      }

      if (!base.IsSuccess(e.Result))
      {
        return Background.Application.Model.States.DownloadError;
      }

      return Background.Application.Model.States.Downloaded;
    }
  }
}
