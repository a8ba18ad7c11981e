/*
 * Repairs the given clients on a background worker and reports the progress through the
 * application status Model. Run stores the status and clients, then starts the worker. OnWork sets
 * Repairing, and OnCompleted writes the resulting state and drops the clients reference.
 */
using System;
using System.ComponentModel;

using Talritra;

namespace Most.Background.Application
{
  public class Repairer : Talritra.Application.Background.Worker
  {
    protected Model Status = null;
    protected Most.Engine.Model.Clients Clients = null;
    public Repairer()
      : base("Application.Repairer")
    {
    }
    public void Run(Model status, Most.Engine.Model.Clients clients)
    {
      this.Status = status;
      this.Clients = clients;

      base.Run();
    }
    protected override void OnWork(Object sender, DoWorkEventArgs e)
    {
      this.Status.State = Model.States.Repairing;

      using (var buffered = new Talritra.AppLogger.Buffered())
      {
        e.Result = this.Repair();
        e.Cancel = base.IsCancelled;
      }
    }
    /// <summary>
    /// If reading or casting the result throws, the exception is logged and Repaired is reported.
    /// </summary>
    protected override void OnCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        if (e.Cancelled)
        {
          this.Status.State = Model.States.Repaired;
        }

        this.Status.State = (Model.States)e.Result;
        this.Clients = null;
      }
      catch (Exception any)
      {
        Logger.Log(any);
        this.Status.State = Model.States.Repaired;
      }
    }
    /// <summary>
    /// Returns Repaired whether or not Clients.Repair throws; a failure is only logged.
    /// </summary>
    private Model.States Repair()
    {
      Model.States state = Model.States.Repaired;

      try
      {
        Most.Engine.Factory.Model.Clients.Repair(this.Clients);
      }
      catch (Exception any)
      {
        Logger.Log(any);
      }
      return state;
    }
  }
}
