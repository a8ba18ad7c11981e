/*
 * Returns the game center's installation id, or null when it is not installed, so meta omits lgc.
 */
using Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class GameCenter
	{
		public static Model.GameCenter Generate()
		{
			if (!TalritraGameCenter.Executable.IsInstalled)
			{
				return null;
			}

			return new Model.GameCenter {installation_id = TalritraGameCenter.Id};
		}
	}
}
