/*
 * Holds the colour set used by the application's WPF resources, starting from a built-in preset
 * chosen by game mode and light or dark theme, optionally overridden by a JSON file in the roaming
 * AppData MOST folder. ApplyConfiguration is the one path that writes to the UI: it stores a
 * clone, writes every colour and brush into Application.Current.Resources and raises
 * ConfigurationChanged. A theme switch reported by the injected theme service resets the
 * configuration to the matching preset, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Talritra;
using Newtonsoft.Json;
using Most.UI.Interfaces;
using Most.UI.Model;

namespace Most.UI.Services
{
    public class ThemeConfigurationService : IThemeConfigurationService
    {
        private readonly Interfaces.IThemeService _themeService;
        /// <summary>
        /// The working copy; it is set only from Clone or a new instance, never to a stored preset
        /// object.
        /// </summary>
        private ThemeConfiguration _current;
        /// <summary>
        /// Together with _currentThemeKind this forms the preset key; LoadForGameMode and
        /// OnThemeChanged change these fields before resetting.
        /// </summary>
        private GameMode _currentGameMode;
        private ThemeKind _currentThemeKind;

        /// <summary>
        /// Keyed by game mode name followed by theme kind name, e.g. "TankiDark"; filled once in
        /// InitializePresets and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, ThemeConfiguration> _presets;

        /// <summary>
        /// Raised only by ApplyConfiguration, after the resources are written, with _current itself
        /// rather than a copy.
        /// </summary>
        public event Action<ThemeConfiguration> ConfigurationChanged;

        public ThemeConfiguration Current => _current;
        public GameMode CurrentGameMode => _currentGameMode;
        public ThemeKind CurrentThemeKind => _currentThemeKind;

        public ThemeConfigurationService(Interfaces.IThemeService themeService)
        {
            _themeService = themeService;
            _presets = new Dictionary<string, ThemeConfiguration>();

            // Order matters: presets must exist before LoadCurrentConfiguration picks one, and the
            // user file is applied last so it replaces the preset. ConfigurationChanged has no
            // subscribers yet at this point, so loading the file raises the event to no one.
            InitializePresets();
            LoadCurrentConfiguration();
            LoadUserConfigurationIfExists();

            // From here on, each theme switch replaces the current configuration, including one
            // loaded from the user file, with the preset for the new theme.
            _themeService.ThemeChanged += OnThemeChanged;
        }

        /// <summary>
        /// Инициализация пресетов тем
        /// </summary>
        private void InitializePresets()
        {
            // Gray1 to Gray4 and PanelOpacity are set by none of the presets, so they keep
            // whatever values a new ThemeConfiguration starts with.
            _presets["TankiDark"] = new ThemeConfiguration
            {
                AccentPrimary = Color.FromRgb(248, 150, 90),
                AccentSecondary = Color.FromRgb(245, 105, 20),
                AccentPressed = Color.FromRgb(172, 074, 14),
                BackgroundPrimary = Color.FromRgb(41, 41, 41),
                BackgroundSecondary = Color.FromRgb(37, 37, 38),
                BackgroundTertiary = Color.FromRgb(58, 58, 63),
                TextPrimary = Color.FromRgb(204, 204, 204),
                TextSecondary = Color.FromRgb(136, 136, 136),
                BackgroundDark = Color.FromRgb(18, 18, 18),
                StatusWarning = Color.FromRgb(245, 105, 20),
                StatusError = Color.FromRgb(249, 19, 54),
                UpdatedHighlight = Color.FromRgb(245, 105, 20),
                HolidayButton = Color.FromRgb(76, 175, 80)
            };

            _presets["TankiLight"] = new ThemeConfiguration
            {
                AccentPrimary = Color.FromRgb(248, 150, 90),
                AccentSecondary = Color.FromRgb(245, 105, 20),
                AccentPressed = Color.FromRgb(172, 074, 14),
                BackgroundPrimary = Color.FromRgb(225, 226, 225),
                BackgroundSecondary = Color.FromRgb(200, 202, 204),
                BackgroundTertiary = Color.FromRgb(200, 202, 204),
                TextPrimary = Color.FromRgb(55, 57, 60),
                TextSecondary = Color.FromRgb(62, 62, 62),
                BackgroundDark = Color.FromRgb(41, 41, 41),
                StatusWarning = Color.FromRgb(245, 105, 20),
                StatusError = Color.FromRgb(249, 19, 54),
                UpdatedHighlight = Color.FromRgb(245, 105, 20),
                HolidayButton = Color.FromRgb(76, 175, 80)
            };

            _presets["KorabliDark"] = new ThemeConfiguration
            {
                AccentPrimary = Color.FromRgb(48, 124, 255),
                AccentSecondary = Color.FromRgb(43, 110, 227),
                AccentPressed = Color.FromRgb(31, 79, 163),
                BackgroundPrimary = Color.FromRgb(41, 41, 41),
                BackgroundSecondary = Color.FromRgb(37, 37, 38),
                BackgroundTertiary = Color.FromRgb(58, 58, 63),
                TextPrimary = Color.FromRgb(204, 204, 204),
                TextSecondary = Color.FromRgb(136, 136, 136),
                BackgroundDark = Color.FromRgb(18, 18, 18),
                StatusWarning = Color.FromRgb(255, 105, 0),
                StatusError = Color.FromRgb(249, 19, 54),
                UpdatedHighlight = Color.FromRgb(67, 131, 184),
                HolidayButton = Color.FromRgb(76, 175, 80)
            };

            _presets["KorabliLight"] = new ThemeConfiguration
            {
                AccentPrimary = Color.FromRgb(48, 124, 255),
                AccentSecondary = Color.FromRgb(31, 79, 163),
                AccentPressed = Color.FromRgb(011, 038, 093),
                BackgroundPrimary = Color.FromRgb(225, 226, 225),
                BackgroundSecondary = Color.FromRgb(200, 202, 204),
                BackgroundTertiary = Color.FromRgb(200, 202, 204),
                TextPrimary = Color.FromRgb(41, 41, 41),
                TextSecondary = Color.FromRgb(62, 62, 62),
                BackgroundDark = Color.FromRgb(41, 41, 41),
                StatusWarning = Color.FromRgb(255, 105, 0),
                StatusError = Color.FromRgb(249, 19, 54),
                UpdatedHighlight = Color.FromRgb(91, 178, 250),
                HolidayButton = Color.FromRgb(76, 175, 80)
            };
        }

        private void LoadCurrentConfiguration()
        {
            _currentGameMode = DetectGameMode();
            // Reads the theme already active in the theme service, so the starting preset matches
            // it.
            _currentThemeKind = _themeService.CurrentTheme;

            // With GameMode.Tanki and ThemeKind.Light this is "TankiLight"; a combination without
            // a preset falls back to a new, default ThemeConfiguration.
            var presetKey = $"{_currentGameMode}{_currentThemeKind}";
            if (_presets.TryGetValue(presetKey, out var preset))
            {
                // Only _current is set here; the application resources are not written, so without
                // a user file the UI keeps its existing resource values until ApplyConfiguration
                // runs.
                _current = (ThemeConfiguration)preset.Clone();
            }
            else
            {
                _current = new ThemeConfiguration();
            }
        }

        private void LoadUserConfigurationIfExists()
        {
            // Same path as the defaults in SaveConfiguration and LoadConfiguration:
            // %AppData%\MOST\theme.config.json.
            var configPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MOST",
                "theme.config.json"
            );

            if (File.Exists(configPath))
            {
                // LoadConfiguration already logs and swallows its own read and parse errors,
                // returning null; this catch covers failures raised while applying the loaded
                // configuration.
                try
                {
                    var userConfig = LoadConfiguration(configPath);
                    if (userConfig != null)
                    {
                        ApplyConfiguration(userConfig);
                        Logger.Log($"[ThemeConfiguration] Loaded user configuration from %AppData%");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log($"[ThemeConfiguration] Failed to load user config: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Определить текущую игру
        /// </summary>
        private GameMode DetectGameMode()
        {
            // Returns Tanki unconditionally, so the starting preset key always begins with Tanki;
            // another mode is chosen only through LoadForGameMode.
            return GameMode.Tanki;
        }

        public void ApplyConfiguration(ThemeConfiguration config)
        {
            // Null is rejected before anything changes, so _current and the resources stay as they
            // were.
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // Cloning keeps later edits to the caller's object, or to a preset passed by
            // ResetToDefaults, out of the active configuration.
            _current = (ThemeConfiguration)config.Clone();
            UpdateResourceDictionary(_current);
            ConfigurationChanged?.Invoke(_current);

            Logger.Log($"[ThemeConfiguration] Applied configuration: {_current}");
        }

        /// <summary>
        /// Обновление глобальных ресурсов
        /// </summary>
        private void UpdateResourceDictionary(ThemeConfiguration config)
        {
            var app = Application.Current;
            // Without a running WPF Application nothing is written, but ApplyConfiguration still
            // stores the clone and raises ConfigurationChanged.
            if (app == null) return;

            // Обновление Color-ресурсов
            app.Resources["Theme.Color.7C"] = config.AccentPrimary;
            // Each setter replaces the entry in the application's own dictionary; elements that
            // reference these keys with DynamicResource pick up the new value, and these entries
            // take precedence over same-named keys in merged dictionaries such as the theme
            // dictionaries swapped by the theme service.
            app.Resources["Theme.Color.8C"] = config.AccentSecondary;
            app.Resources["Theme.Color.9C"] = config.AccentPressed;
            app.Resources["Theme.Color.1C"] = config.BackgroundPrimary;
            app.Resources["Theme.Color.2C"] = config.BackgroundSecondary;
            app.Resources["Theme.Color.3C"] = config.BackgroundTertiary;
            app.Resources["Theme.Color.4C"] = config.TextPrimary;
            app.Resources["Theme.Color.5C"] = config.TextSecondary;
            app.Resources["Theme.Color.6C"] = config.BackgroundDark;
            app.Resources["Theme.Color.11C"] = config.StatusWarning;
            app.Resources["Theme.Color.Red"] = config.StatusError;
            app.Resources["Theme.Color.UpdatedModHighlight"] = config.UpdatedHighlight;
            app.Resources["Theme.Color.Holiday.Button"] = config.HolidayButton;
            app.Resources["Theme.Color.Gray1"] = config.Gray1;
            app.Resources["Theme.Color.Gray2"] = config.Gray2;
            app.Resources["Theme.Color.Gray3"] = config.Gray3;
            app.Resources["Theme.Color.Gray4"] = config.Gray4;

            // Brushs--
            app.Resources["Theme.Brush.7C"] = new SolidColorBrush(config.AccentPrimary);
            // Every call creates new brush objects rather than changing existing ones, and each
            // Theme.Brush key is paired with the Theme.Color key of the same suffix and the same
            // source colour.
            app.Resources["Theme.Brush.8C"] = new SolidColorBrush(config.AccentSecondary);
            app.Resources["Theme.Brush.9C"] = new SolidColorBrush(config.AccentPressed);
            app.Resources["Theme.Brush.1C"] = new SolidColorBrush(config.BackgroundPrimary);
            app.Resources["Theme.Brush.2C"] = new SolidColorBrush(config.BackgroundSecondary);
            app.Resources["Theme.Brush.3C"] = new SolidColorBrush(config.BackgroundTertiary);
            app.Resources["Theme.Brush.4C"] = new SolidColorBrush(config.TextPrimary);
            app.Resources["Theme.Brush.5C"] = new SolidColorBrush(config.TextSecondary);
            app.Resources["Theme.Brush.6C"] = new SolidColorBrush(config.BackgroundDark);
            app.Resources["Theme.Brush.11C"] = new SolidColorBrush(config.StatusWarning);
            app.Resources["Theme.Brush.Red"] = new SolidColorBrush(config.StatusError);
            app.Resources["Theme.Brush.UpdatedModHighlight"] = new SolidColorBrush(config.UpdatedHighlight);
            app.Resources["Theme.Brush.Holiday.Button"] = new SolidColorBrush(config.HolidayButton);
            app.Resources["Theme.Brush.Gray1"] = new SolidColorBrush(config.Gray1);
            app.Resources["Theme.Brush.Gray2"] = new SolidColorBrush(config.Gray2);
            app.Resources["Theme.Brush.Gray3"] = new SolidColorBrush(config.Gray3);
            app.Resources["Theme.Brush.Gray4"] = new SolidColorBrush(config.Gray4);

            // Специальные ресурсы--
            app.Resources["Theme.DebugPanel.Opacity"] = config.PanelOpacity;

            // Обновление производных ресурсов--
            UpdateDependentBrushes(app.Resources, config);
        }

        /// <summary>
        /// Writes control-specific brushes that reuse the base colours, e.g. the header background
        /// uses BackgroundTertiary and status-bar and message-box button text uses
        /// BackgroundPrimary, so they follow any configuration change without settings of their
        /// own.
        /// </summary>
        private void UpdateDependentBrushes(ResourceDictionary resources, ThemeConfiguration config)
        {
            // Хедер--
            resources["Theme.Brush.Header.Background"] = new SolidColorBrush(config.BackgroundTertiary);
            resources["Theme.Brush.Header.Foreground"] = new SolidColorBrush(config.TextPrimary);

            // Статус-бар кнопки--
            resources["Theme.Status.Button.Background"] = new SolidColorBrush(config.AccentSecondary);
            resources["Theme.Status.Button.Foreground"] = new SolidColorBrush(config.BackgroundPrimary);
            resources["Theme.Status.Button.Over.Background"] = new SolidColorBrush(config.AccentPrimary);

            // Message box--
            resources["Theme.MessageBox.Button.Background"] = new SolidColorBrush(config.AccentSecondary);
            resources["Theme.MessageBox.Button.Foreground"] = new SolidColorBrush(config.BackgroundPrimary);

            // ScrollBar--
            resources["Theme.ScrollBar.Background"] = new SolidColorBrush(config.Gray3);
            resources["Theme.ScrollBar.Foreground"] = new SolidColorBrush(config.Gray2);

            // TreeView--
            resources["Theme.TreeView.Foreground"] = new SolidColorBrush(config.TextPrimary);

            // Чекбоксы и радиокнопки--
            resources["Theme.Checkbox.Checked.Background"] = new SolidColorBrush(config.AccentSecondary);

            // Progress bar--
            resources["Theme.ProgressBar.Indicator.Background"] = new SolidColorBrush(config.AccentSecondary);
        }

        /// <summary>
        /// Does nothing, not even log, when no preset matches the current mode and theme kind,
        /// leaving the configuration as it was.
        /// </summary>
        public void ResetToDefaults() 
        {
            var presetKey = $"{_currentGameMode}{_currentThemeKind}";
            if (_presets.TryGetValue(presetKey, out var preset))
            {
                // ApplyConfiguration clones the preset, so the stored preset stays untouched by
                // later edits; any user-loaded or previously applied colours are discarded here.
                ApplyConfiguration(preset);
                Logger.Log($"[ThemeConfiguration] Reset to defaults for {presetKey}");
            }
        }

        /// <summary>
        /// Загрузить пресет для указанной игры и темы
        /// </summary>
        public void LoadForGameMode(GameMode mode, ThemeKind themeKind)
        {
            // The fields change even when the pair has no preset, in which case the colours shown
            // stay those of the previous configuration.
            _currentGameMode = mode;
            _currentThemeKind = themeKind;
            ResetToDefaults();
        }

        public void SaveConfiguration(string path = null)
        {
            // Only the default path gets its folder created; for a caller-supplied path the folder
            // must already exist or the write fails into the log.
            if (path == null)
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var mostPath = Path.Combine(appDataPath, "MOST");
                if (!Directory.Exists(mostPath))
                {
                    Directory.CreateDirectory(mostPath);
                }
                path = Path.Combine(mostPath, "theme.config.json");
            }

            try
            {
                // Writes _current, the active configuration, as indented JSON; errors are logged
                // and not rethrown, so callers cannot tell whether saving succeeded.
                var settings = Newtonsoft.Json.JsonConvert.SerializeObject(_current, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(path, settings);
            }
            catch (Exception ex)
            {
                Logger.Log($"[ThemeConfiguration] Save error: {ex.Message}");
            }
        }

        /// <summary>
        /// Загрузить конфигурацию из файла
        /// </summary>
        public ThemeConfiguration LoadConfiguration(string path = null)
        {
            if (path == null)
            {
                path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "MOST",
                    "theme.config.json"
                );
            }

            // A missing file, unreadable text or invalid JSON all end in a log entry and a null
            // result; the result is not applied, which is left to the caller.
            try
            {
                var json = File.ReadAllText(path);
                var config = JsonConvert.DeserializeObject<ThemeConfiguration>(json);
                Logger.Log($"[ThemeConfiguration] Loaded from {path}");
                return config;
            }
            catch (Exception ex)
            {
                Logger.Log($"[ThemeConfiguration] Load error: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Returns a clone so callers may edit the result freely, or null after logging when
        /// presetName is not one of the keys filled in InitializePresets.
        /// </summary>
        public ThemeConfiguration GetPreset(string presetName)
        {
            if (_presets.TryGetValue(presetName, out var preset))
            {
                return (ThemeConfiguration)preset.Clone();
            }
            Logger.Log($"[ThemeConfiguration] Preset not found: {presetName}");
            return null;
        }

        /// <summary>
        /// Runs on each ThemeChanged from the theme service; the game mode is kept and only the
        /// theme kind changes before the preset reset.
        /// </summary>
        private void OnThemeChanged(ThemeKind newTheme)
        {
            _currentThemeKind = newTheme;
            ResetToDefaults();
        }

        /// <summary>
        /// The theme service's event holds a reference to this instance until this handler is
        /// removed.
        /// </summary>
        public void Dispose()
        {
            _themeService.ThemeChanged -= OnThemeChanged;
        }
    }
}
