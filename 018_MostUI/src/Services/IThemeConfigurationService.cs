/*
 * Declares the two game modes and a contract for the current theme configuration and its game mode
 * and theme kind. Through it a configuration can be applied, reset to defaults, loaded for a mode
 * and theme kind, saved to or loaded from an optional path, or looked up as a named preset. An
 * event carries the ThemeConfiguration when the configuration changes.
 */
using Most.UI.Model;
using System;

namespace Most.UI.Services
{
    public enum GameMode
    {
        Tanki,
        Korabli
    }

    public interface IThemeConfigurationService
    {
        ThemeConfiguration Current { get; }
        GameMode CurrentGameMode { get; }
        ThemeKind CurrentThemeKind { get; }
        event Action<ThemeConfiguration> ConfigurationChanged;

        void ApplyConfiguration(ThemeConfiguration config);
        void ResetToDefaults();
        void LoadForGameMode(GameMode mode, ThemeKind themeKind);
        void SaveConfiguration(string path = null);
        ThemeConfiguration LoadConfiguration(string path = null);
        ThemeConfiguration GetPreset(string presetName);
    }
}
