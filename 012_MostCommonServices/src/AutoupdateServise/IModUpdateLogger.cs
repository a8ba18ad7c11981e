/*
 * Logging contract for the mod auto-update service, separating normal and error messages.
 */
namespace Most.Common.Services.AutoupdateServise
{
	public interface IModUpdateLogger
	{
		void Log(string message);
		void LogError(string message);
	}
}
