using System.Threading.Tasks;

namespace Most.Common.Services.NavigationService
{
	public enum NavigationDirection
	{
		Modifications,
		Settings,
		Information,
		ClientSelection,
		/// <summary>
		/// The calendar page after a logout: shown again from the start.
		/// </summary>
		Forward
	}
	/// <summary>
	/// Switches the shown section; forcedNavigate is optional and null by default.
	/// </summary>
	public interface INavigationService
	{
		Task NavigateToAsync(NavigationDirection section, bool? forcedNavigate = null);
	}
}
