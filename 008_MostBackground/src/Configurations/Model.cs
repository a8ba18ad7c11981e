/*
 * Holds the current configurations workflow state and publishes its changes to subscribers.
 */
using System;

using Talritra.Application.Model;

namespace Most.Background.Configurations
{
  public class Model
  {
    /// <summary>
    /// The states cover loading, downloading, updating and sharing, each with its error outcomes,
    /// plus manual, waiting and Done states.
    /// </summary>
    public enum States
    {
      Unknown,
      Load,
      Loading,
      Loaded,
      Downloading,
      Downloaded,
      Updating,
      Updated,
      Sharing,
      Shared,
      InternetError,
      LoadError,
      LoadManual,
      UpdateManual,
      DownloadError,
      UpdateError,
      ShareError,
      Corrupted,
      WaitUser,
      CheckingGameCenterError,
      Done
    }

    public States State
    {
      get
      {
        return this.state.Value;
      }

      set
      {
        this.state.Value = value;
      }
    }
    public event EventHandler<States> StateChanged
    {
      add
      {
        this.state.Changed += value;
      }

      remove
      {
        this.state.Changed -= value;
      }
    }
    /// <summary>
    /// The value lives in a ValueQueue named "Configurations" that starts at Unknown. State and
    /// StateChanged forward directly to its Value and Changed.
    /// </summary>
    private ValueQueue<States> state = new ValueQueue<States>("Configurations", States.Unknown);
  }
}
