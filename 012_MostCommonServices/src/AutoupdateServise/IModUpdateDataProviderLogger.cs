/*
 * Logging contract for the update data provider, separating plain and error messages.
 */
namespace Most.Common.Services.AutoupdateServise
{
	public interface IModUpdateDataProviderLogger
	{
		void Log(string message);
		void LogError(string message);
	}
}
