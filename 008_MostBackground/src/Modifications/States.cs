/*
 * Lists the modifications workflow states, from Unknown through installation to its error
 * outcomes.
 */
namespace Most.Background.Modifications
{
  public enum States
  {
    Unknown,
    Ready,
    Changed,
    Install,
    Installing,
    Installed,
    InternetError,
    CancelledByUser,
    AccessDenied,
    Corrupted
  }
}
