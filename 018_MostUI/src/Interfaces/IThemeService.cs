/*
 * Contract for applying or toggling between theme kinds, with an event that carries the new kind.
 */
using Most.UI.Model;
using System;

namespace Most.UI.Interfaces
{
    public interface IThemeService
    {
        ThemeKind CurrentTheme { get; }
        void ApplyTheme(ThemeKind theme);
        void ToggleTheme();
        event Action<ThemeKind> ThemeChanged;
    }
}
