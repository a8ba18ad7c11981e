/*
 * Themes a tray menu can use: light, dark or custom.
 */
namespace Most.Common.Services.TrayService
{
	public enum MenuTheme
	{
		Light,
		Dark,
		Custom
	}
}
