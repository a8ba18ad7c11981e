/*
 * Brings the local configurations up to date with the server's on a background worker and reports
 * to the configurations status Model. Run stores the current configurations and status, then
 * starts the base downloader. OnWork clears the previous error, sets Updating and stores the
 * boolean from Update. OnCompleted maps that boolean to Updated, UpdateError or InternetError.
 */
using System;
using System.ComponentModel;
using System.Net;

using Talritra;

using Most.Configuration;

namespace Most.Background.Configurations
{
  public class Updater : Background.Downloader
  {
    protected Configuration.Model.Configurations Configurations;
    protected Model Status;
    public Updater()
      : base("Configurations.Updater")
    {
    }
    public void Run(Configuration.Model.Configurations configurations, Model status, Background.Model model)
    {
      this.Configurations = configurations;
      this.Status = status;
      this.Run(model);
    }

    protected override void OnWork(Object sender, DoWorkEventArgs e)
    {
      this.Model.Error = null;
      this.Status.State = Background.Configurations.Model.States.Updating;

      using (var buffered = new Talritra.AppLogger.Buffered())
      {
        e.Result = this.Update();
        e.Cancel = base.IsCancelled;
      }
    }
    protected override void OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      this.Status.State = this.State(e);
    }

    /// <summary>
    /// Loads the server's configurations and acts only when they differ from the stored ones. In
    /// that case it marks the work prolonged, loads the raw transactions, generates update
    /// transactions against the current configurations and executes them. Finding no difference
    /// still counts as success. Any exception, including missing configurations, is logged as
    /// UpdateFailed and returns false.
    /// </summary>
    private Boolean Update()
    {
      Boolean isSuccess = false;

      try
      {
        this.CheckCancel();

        using (var host = new WebClient())
        {
          // Gives the base worker a callback that calls CancelAsync on this client.
          base.Register(() => { host.CancelAsync(); });

          var configurations = Most.Web.Configurations.Load(host);

          if (this.HasChanges(configurations))
          {
            this.CheckCancel();

            this.Model.IsProlonged = true;

            var rawTransactions = Most.Web.Transactions.Load(host, configurations);

            this.CheckCancel();

            var transactions = Most.Engine.Factory.Model.Update.Transactions.Generate(this.Configurations, rawTransactions, base.Cancellation.Token);

            this.Execute(transactions, true);
          }
        }
        isSuccess = true;
      }
      catch (Exception any)
      {
        this.Model.Error = new UpdateFailed(any);
        Logger.Log(this.Model.Error);

        this.Model.IsProlonged = true;

        isSuccess = false;
      }
      return isSuccess;
    }
    /// <summary>
    /// Throws when Run was given null configurations, which Update turns into a failed result.
    /// </summary>
    private Boolean HasChanges(Configuration.Model.Raw.Configurations configurations)
    {
      if (this.Configurations == null)
      {
        throw new Exception("[Configurations::Updating] The configurations wasn't load");
      }

      return this.Configurations.IsDifferent(configurations);
    }

    /// <summary>
    /// Cancellation is reported as UpdateError rather than Done, and an internet error wins over a
    /// failed result.
    /// </summary>
    protected Model.States State(RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        return Background.Configurations.Model.States.UpdateError;
      }

      if (this.Model.IsInternetError)
      {
        return Background.Configurations.Model.States.InternetError;
      }

      if (!base.IsSuccess(e.Result))
      {
        return Background.Configurations.Model.States.UpdateError;
      }

      return Background.Configurations.Model.States.Updated;
    }
  }
}
