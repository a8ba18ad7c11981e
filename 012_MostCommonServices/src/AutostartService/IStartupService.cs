/*
 * Contract to turn the application's automatic start on or off and to query it.
 */
namespace Most.Common.Services.AutostartService
{
	public interface IStartupService
	{
		void SetStartupEnabled(bool isEnabled);
		bool IsStartupEnabled();
	}
}
