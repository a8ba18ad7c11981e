/*
 * Lists the menu sections: clients, modifications, calendar, settings and presets.
 */
namespace Most.UI.Model
{
	public enum MenuItemType
	{
		Clients,
		Modifications,
		Calendar,
		Settings,
		Presets
	}
}
