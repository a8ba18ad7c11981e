/*
 * Lists the two theme kinds, light and dark, that IThemeService works with.
 */
namespace Most.UI.Model
{
	public enum ThemeKind
	{
		Light,
		Dark
	}
}
