/*
 * Holds the current application workflow state and lets listeners follow its changes.
 */
using System;

using Talritra.Application.Model;

namespace Most.Background.Application
{
  public class Model
  {
    public enum States
    {
      Unknown,
      Repair,
      Repairing,
      Repaired,
      Upgrade,
      ManualUpgrade,
      Check,
      Checking,
      CheckingError,
      CheckingGameCenterError,
      Invitation,
      Download,
      Downloading,
      Downloaded,
      DownloadError,
      InternetError,
      Unavailable,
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
    /// The value lives in a ValueQueue named "Application" that starts at Unknown. State and
    /// StateChanged forward straight to its Value and Changed, so a subscriber attaches to the
    /// queue itself.
    /// </summary>
    private ValueQueue<States> state = new ValueQueue<States>("Application", States.Unknown);

    /// <summary>
    /// The checker reads this to choose between Download and Invitation when an upgrade is
    /// required.
    /// </summary>
    public Boolean WasInvitaion { get; set; }
  }
}
