/*
 * Runs the application check on a background worker and reports the result through the shared
 * status Model. Run must store the status before the worker starts, because both OnWork and
 * OnCompleted read it. OnWork sets Checking and returns the state chosen by Check as the work
 * result. OnCompleted copies that state into Status.State, or Done when the work was cancelled.
 */
using System;
using System.ComponentModel;
using System.Net;

using Talritra;

namespace Most.Background.Application
{
  public class Checker : Talritra.Application.Background.Worker
  {
    protected Model Status = null;
    public Checker()
      : base("Application.Checker")
    {
    }
    public void Run(Model status)
    {
      this.Status = status;
      base.Run();
    }
    protected override void OnWork(Object sender, DoWorkEventArgs e)
    {
      this.Status.State = Model.States.Checking;

      using (var buffered = new Talritra.AppLogger.Buffered())
      {
        e.Result = this.Check();
        e.Cancel = base.IsCancelled;
      }
    }
    protected override void OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        if (e.Cancelled)
        {
          this.Status.State = Model.States.Done;
          return;
        }

        // If casting the result throws, the catch below logs the exception and reports
        // CheckingError instead.
        this.Status.State = (Model.States)e.Result;
      }
      catch (Exception any)
      {
        Logger.Log(any);
        this.Status.State = Model.States.CheckingError;
      }
    }
    /// <summary>
    /// Starts at Done, so an available app with no required upgrade reports Done. An unavailable
    /// app gives Unavailable. A required upgrade returns Download if WasInvitaion is already set,
    /// and Invitation otherwise. An exception gives CheckingGameCenterError, InternetError for
    /// connection failures, or CheckingError.
    /// </summary>
    private Model.States Check()
    {
      Model.States state = Model.States.Done;

      try
      {
        using (var host = new WebClient())
        {
          // Gives the base worker a callback that calls CancelAsync on this client.
          base.Register(() => { host.CancelAsync(); });

          Most.Web.Host.Load(host);
        }
        Configuration.Storage.Raw.Storage.Upgrade.Clear();

        if (!base._currentApp.Available)
        {
          state = Model.States.Unavailable;
        }
        else if (base._currentApp.Upgrade.IsRequired)
        {
          return ((Status.WasInvitaion) ? Model.States.Download : Model.States.Invitation);
        }
      }
      catch (GameCenterIsNotAvailable)
      {
        state = Model.States.CheckingGameCenterError;
      }
      catch (Exception any)
      {
        Logger.Log(any);

        if (Talritra.TalritraException.Reason.Web.IsConnectionException(any))
        {
          state = Model.States.InternetError;
        }
        else
        {
          state = Model.States.CheckingError;
        }
      }

      return state;
    }
  }
}
