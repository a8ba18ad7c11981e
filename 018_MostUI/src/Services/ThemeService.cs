/*
 * Switches the application's colour theme by replacing the merged resource dictionaries whose
 * source path contains "/Themes/" with one dictionary for the chosen theme, then records the theme
 * and raises ThemeChanged for listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Most.UI.Interfaces;
using Most.UI.Model;


namespace Most.UI.Services
{
    public class ThemeService : IThemeService
    {
        public static string Key = "Tanki";
        private ThemeKind _currentTheme;

        public event Action<ThemeKind> ThemeChanged;

        public ThemeKind CurrentTheme => _currentTheme;

        public void ApplyTheme(ThemeKind theme)
        {
            // _currentTheme starts at the enum's default value, so applying that value before any
            // other theme returns here without loading a dictionary.
            if (_currentTheme == theme)
                return;

            var app = Application.Current;
            if (app?.Resources?.MergedDictionaries == null)
                return;

            // The dictionary added below has a path built from the theme name and Key: for Dark
            // with Key "Tanki" it is "/Most.UI;component/Resources/Themes/Dark.Tanki.Colors.xaml".
            var mergedDictionaries = app.Resources.MergedDictionaries;

            // Удаляем предыдущие словари тем--
            var themeDictionaries = mergedDictionaries
                .Where(d => d.Source?.OriginalString.Contains("/Themes/") ?? false)
                .ToList();

            // The matches were copied with ToList first because removing from MergedDictionaries
            // while enumerating it would throw.
            foreach (var dict in themeDictionaries)
            {
                mergedDictionaries.Remove(dict);
            }

            // Добавляем новый словарь--
            mergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri($"/Most.UI;component/Resources/Themes/{theme}.{Key}.Colors.xaml", UriKind.RelativeOrAbsolute)
            });

            _currentTheme = theme;
            ThemeChanged?.Invoke(theme);
        }
        

        public void ToggleTheme()
        {
            var newTheme = _currentTheme == ThemeKind.Dark ? ThemeKind.Light : ThemeKind.Dark;
            ApplyTheme(newTheme);
        }
    }
}
