namespace Talritra
{
	/// <summary>
	/// The game center a job needs is not there or not running (008 Application.Checker catches it).
	/// </summary>
	public class GameCenterIsNotAvailable : System.Exception
	{
		public GameCenterIsNotAvailable() : base(TalritraException.Message("Talritra.Error.GameCenterIsNotAvailable.Message")) { }
	}
}
