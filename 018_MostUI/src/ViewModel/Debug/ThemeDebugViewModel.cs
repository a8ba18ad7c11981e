/*
 * Backs a theme debugging window: it copies the service's current theme colors and debug-window
 * geometry into bindable properties and pushes edits back through IThemeConfigurationService as
 * new configurations. Each color has a Color property, a hex-string twin that parses into it, and
 * an Apply/Reset command pair. Apply clones the service's current configuration, changes that one
 * color and applies the clone. A snapshot in _originalConfig is the baseline that Reset returns
 * to. It is taken again whenever a preset, a loaded file or the defaults replace the whole
 * configuration, and every action reports its outcome through StatusMessage.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Most.UI.Services;
using Most.UI.Model;
using Most.UI.Helpers;
using Most.UI.Helpers.Infrastructure;
using Talritra.Application.ViewModel;

namespace Most.UI.ViewModel.Debug
{
    /// <summary>
    /// ViewModel для ThemeDebugWindow
    /// МВВМ-архитектура: получает сервис через конструктор
    /// </summary>
    public class ThemeDebugViewModel : PropertyChangedBase
    {
        // =====================================================================
        // Никаких ссылок на конкретные ViewModels!
        // Только IThemeConfigurationService для управления темами
        // =====================================================================
        #region Fields

        private readonly IThemeConfigurationService _configService;
        /// <summary>
        /// Baseline for the per-color Reset commands, held as a clone so later changes to the
        /// service's Current do not alter it; ApplyPreset, LoadConfiguration and ResetToDefaults
        /// each replace it.
        /// </summary>
        private ThemeConfiguration _originalConfig;

        /// <summary>
        /// Starts null until the first command runs; the #nullable enable context does not flag
        /// this because the field is never assigned in the constructor.
        /// </summary>
        private string _statusMessage;

        /// <summary>
        /// Geometry fields are filled once in the constructor from the Debug* values of the current
        /// configuration; later theme loads or presets in this class do not refresh them.
        /// </summary>
        private double _windowLeft;
        private double _windowTop;
        private double _windowWidth;
        private double _windowHeight;
        /// <summary>
        /// Starts at fully opaque, but the constructor overwrites it with the configured
        /// DebugWindowOpacity.
        /// </summary>
        private double _windowOpacity = 1.0;
        private bool _isTopmost;

        private Color _accentPrimary;
        private Color _accentSecondary;
        private Color _accentPressed;

        private Color _backgroundPrimary;
        private Color _backgroundSecondary;
        private Color _backgroundTertiary;

        private Color _textPrimary;
        private Color _textSecondary;

        private Color _backgroundDark;

        private Color _statusWarning;
        private Color _statusError;
        private Color _updatedHighlight;
        private Color _holidayButton;

        #endregion

        #region Dependency Injection Constructor

        /// <summary>
        /// Order matters: the snapshot is cloned before any property is set, and the colors are
        /// loaded before the commands exist, so no command can run against a half-built object.
        /// </summary>
        public ThemeDebugViewModel(IThemeConfigurationService configService)
        {
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));

            // Computed once, so ModeInfo keeps showing the mode and theme kind that were active
            // when this view model was created.
            ModeInfo = $"{_configService.CurrentGameMode} | {_configService.CurrentThemeKind}";
            // Cloning means the snapshot keeps its values even if the service's Current instance
            // is later mutated.
            _originalConfig = (ThemeConfiguration)_configService.Current.Clone();

            WindowLeft = configService.Current.DebugWindowLeft;
            WindowTop = configService.Current.DebugWindowTop;
            WindowWidth = configService.Current.DebugWindowWidth;
            WindowHeight = configService.Current.DebugWindowHeight;
            WindowOpacity = configService.Current.DebugWindowOpacity;
            IsTopmost = configService.Current.DebugWindowIsTopmost;

            // Goes through the property setters, so each color and its hex twin raise change
            // notifications even during construction.
            LoadFromConfiguration(_configService.Current);

            ApplyPresetCommand = new RelayCommand<string>(ApplyPreset);
            SaveConfigurationCommand = new RelayCommand(SaveConfiguration);
            LoadConfigurationCommand = new RelayCommand(LoadConfiguration);
            ResetToDefaultsCommand = new RelayCommand(ResetToDefaults);

            // Each Apply lambda copies the value currently shown in the view model into the cloned
            // configuration that ApplyColor builds, so only that one color changes in the applied
            // configuration.
            ApplyAccentPrimaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.AccentPrimary = AccentPrimary));
            // The chained assignment first sets the bound property to the snapshot value, which
            // refreshes the UI and hex text, then writes that same value into the clone. Example:
            // with AccentPrimary edited but the snapshot red, both the view model and the applied
            // configuration become red again.
            ResetAccentPrimaryCommand = new RelayCommand(() =>
                ResetColor(c => c.AccentPrimary = AccentPrimary = _originalConfig.AccentPrimary));

            ApplyAccentSecondaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.AccentSecondary = AccentSecondary));
            ResetAccentSecondaryCommand = new RelayCommand(() =>
                ResetColor(c => c.AccentSecondary = AccentSecondary = _originalConfig.AccentSecondary));

            ApplyAccentPressedCommand = new RelayCommand(() =>
                ApplyColor(c => c.AccentPressed = AccentPressed));
            ResetAccentPressedCommand = new RelayCommand(() =>
                ResetColor(c => c.AccentPressed = AccentPressed = _originalConfig.AccentPressed));

            ApplyBackgroundPrimaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.BackgroundPrimary = BackgroundPrimary));
            ResetBackgroundPrimaryCommand = new RelayCommand(() =>
                ResetColor(c => c.BackgroundPrimary = BackgroundPrimary = _originalConfig.BackgroundPrimary));

            ApplyBackgroundSecondaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.BackgroundSecondary = BackgroundSecondary));
            ResetBackgroundSecondaryCommand = new RelayCommand(() =>
                ResetColor(c => c.BackgroundSecondary = BackgroundSecondary = _originalConfig.BackgroundSecondary));

            ApplyBackgroundTertiaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.BackgroundTertiary = BackgroundTertiary));
            ResetBackgroundTertiaryCommand = new RelayCommand(() =>
                ResetColor(c => c.BackgroundTertiary = BackgroundTertiary = _originalConfig.BackgroundTertiary));

            ApplyTextPrimaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.TextPrimary = TextPrimary));
            ResetTextPrimaryCommand = new RelayCommand(() =>
                ResetColor(c => c.TextPrimary = TextPrimary = _originalConfig.TextPrimary));

            ApplyTextSecondaryCommand = new RelayCommand(() =>
                ApplyColor(c => c.TextSecondary = TextSecondary));
            ResetTextSecondaryCommand = new RelayCommand(() =>
                ResetColor(c => c.TextSecondary = TextSecondary = _originalConfig.TextSecondary));

            ApplyBackgroundDarkCommand = new RelayCommand(() =>
                ApplyColor(c => c.BackgroundDark = BackgroundDark));
            ResetBackgroundDarkCommand = new RelayCommand(() =>
                ResetColor(c => c.BackgroundDark = BackgroundDark = _originalConfig.BackgroundDark));

            ApplyStatusWarningCommand = new RelayCommand(() =>
                ApplyColor(c => c.StatusWarning = StatusWarning));
            ResetStatusWarningCommand = new RelayCommand(() =>
                ResetColor(c => c.StatusWarning = StatusWarning = _originalConfig.StatusWarning));

            ApplyStatusErrorCommand = new RelayCommand(() =>
                ApplyColor(c => c.StatusError = StatusError));
            ResetStatusErrorCommand = new RelayCommand(() =>
                ResetColor(c => c.StatusError = StatusError = _originalConfig.StatusError));

            ApplyUpdatedHighlightCommand = new RelayCommand(() =>
                ApplyColor(c => c.UpdatedHighlight = UpdatedHighlight));
            ResetUpdatedHighlightCommand = new RelayCommand(() =>
                ResetColor(c => c.UpdatedHighlight = UpdatedHighlight = _originalConfig.UpdatedHighlight));

            ApplyHolidayButtonCommand = new RelayCommand(() =>
                ApplyColor(c => c.HolidayButton = HolidayButton));
            ResetHolidayButtonCommand = new RelayCommand(() =>
                ResetColor(c => c.HolidayButton = HolidayButton = _originalConfig.HolidayButton));
        }

        #endregion

        #region Properties - Window

        public double WindowLeft
        {
            get => _windowLeft;
            set => SetAndNotify(ref _windowLeft, value);
        }

        public double WindowTop
        {
            get => _windowTop;
            set => SetAndNotify(ref _windowTop, value);
        }

        public double WindowWidth
        {
            get => _windowWidth;
            set => SetAndNotify(ref _windowWidth, value);
        }

        public double WindowHeight
        {
            get => _windowHeight;
            set => SetAndNotify(ref _windowHeight, value);
        }

        /// <summary>
        /// Both the opacity and its percentage view must stay consistent, so a real change also
        /// notifies WindowOpacityPercentage.
        /// </summary>
        public double WindowOpacity
        {
            get => _windowOpacity;
            set
            {
                // SetAndNotify returns whether the value changed, so an unchanged assignment
                // raises no extra notification for the percentage.
                if (SetAndNotify(ref _windowOpacity, value))
                {
                    NotifyOfPropertyChange(nameof(WindowOpacityPercentage));
                }
            }
        }

        /// <summary>
        /// Integer percent view of WindowOpacity for sliders or spin boxes.
        /// </summary>
        public int WindowOpacityPercentage
        {
            // The cast truncates rather than rounds: an opacity of 0.856 reads as 85.
            get => (int)(_windowOpacity * 100);
            // Writing back goes through WindowOpacity, so 85 becomes 0.85 and both properties are
            // notified; a fractional opacity such as 0.856 is lost once the percentage is written.
            set => WindowOpacity = value / 100.0;
        }

        public bool IsTopmost
        {
            get => _isTopmost;
            set => SetAndNotify(ref _isTopmost, value);
        }

        /// <summary>
        /// Get-only and set in the constructor, so it never raises a change notification.
        /// </summary>
        public string ModeInfo { get; }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetAndNotify(ref _statusMessage, value);
        }

        #endregion

        #region Properties - Colors

        /// <summary>
        /// Like every color property below, a real change also notifies the matching Hex property,
        /// because that string is computed from this color on each read.
        /// </summary>
        public Color AccentPrimary
        {
            get => _accentPrimary;
            set
            {
                if (SetAndNotify(ref _accentPrimary, value))
                {
                    NotifyOfPropertyChange(nameof(AccentPrimaryHex));
                }
            }
        }

        /// <summary>
        /// The hex string is not stored: reads format the current color, and writes only parse into
        /// the Color property.
        /// </summary>
        public string AccentPrimaryHex
        {
            get => ColorHelper.ToHex(AccentPrimary);
            set
            {
                // Text that fails to parse is ignored: the color keeps its old value and no
                // notification is raised, so a half-typed value in a bound text box leaves the
                // previous color in place.
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    AccentPrimary = c;
                }
            }
        }

        public Color AccentSecondary
        {
            get => _accentSecondary;
            set
            {
                if (SetAndNotify(ref _accentSecondary, value))
                {
                    NotifyOfPropertyChange(nameof(AccentSecondaryHex));
                }
            }
        }

        public string AccentSecondaryHex
        {
            get => ColorHelper.ToHex(AccentSecondary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    AccentSecondary = c;
                }
            }
        }

        public Color AccentPressed
        {
            get => _accentPressed;
            set
            {
                if (SetAndNotify(ref _accentPressed, value))
                {
                    NotifyOfPropertyChange(nameof(AccentPressedHex));
                }
            }
        }

        public string AccentPressedHex
        {
            get => ColorHelper.ToHex(AccentPressed);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    AccentPressed = c;
                }
            }
        }

        public Color BackgroundPrimary
        {
            get => _backgroundPrimary;
            set
            {
                if (SetAndNotify(ref _backgroundPrimary, value))
                {
                    NotifyOfPropertyChange(nameof(BackgroundPrimaryHex));
                }
            }
        }

        public string BackgroundPrimaryHex
        {
            get => ColorHelper.ToHex(BackgroundPrimary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    BackgroundPrimary = c;
                }
            }
        }

        public Color BackgroundSecondary
        {
            get => _backgroundSecondary;
            set
            {
                if (SetAndNotify(ref _backgroundSecondary, value))
                {
                    NotifyOfPropertyChange(nameof(BackgroundSecondaryHex));
                }
            }
        }

        public string BackgroundSecondaryHex
        {
            get => ColorHelper.ToHex(BackgroundSecondary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    BackgroundSecondary = c;
                }
            }
        }

        public Color BackgroundTertiary
        {
            get => _backgroundTertiary;
            set
            {
                if (SetAndNotify(ref _backgroundTertiary, value))
                {
                    NotifyOfPropertyChange(nameof(BackgroundTertiaryHex));
                }
            }
        }

        public string BackgroundTertiaryHex
        {
            get => ColorHelper.ToHex(BackgroundTertiary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    BackgroundTertiary = c;
                }
            }
        }

        public Color TextPrimary
        {
            get => _textPrimary;
            set
            {
                if (SetAndNotify(ref _textPrimary, value))
                {
                    NotifyOfPropertyChange(nameof(TextPrimaryHex));
                }
            }
        }

        public string TextPrimaryHex
        {
            get => ColorHelper.ToHex(TextPrimary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    TextPrimary = c;
                }
            }
        }

        public Color TextSecondary
        {
            get => _textSecondary;
            set
            {
                if (SetAndNotify(ref _textSecondary, value))
                {
                    NotifyOfPropertyChange(nameof(TextSecondaryHex));
                }
            }
        }

        public string TextSecondaryHex
        {
            get => ColorHelper.ToHex(TextSecondary);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    TextSecondary = c;
                }
            }
        }

        public Color BackgroundDark
        {
            get => _backgroundDark;
            set
            {
                if (SetAndNotify(ref _backgroundDark, value))
                {
                    NotifyOfPropertyChange(nameof(BackgroundDarkHex));
                }
            }
        }

        public string BackgroundDarkHex
        {
            get => ColorHelper.ToHex(BackgroundDark);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    BackgroundDark = c;
                }
            }
        }

        public Color StatusWarning
        {
            get => _statusWarning;
            set
            {
                if (SetAndNotify(ref _statusWarning, value))
                {
                    NotifyOfPropertyChange(nameof(StatusWarningHex));
                }
            }
        }

        /// <summary>
        /// Same pattern as the other hex properties: an invalid string leaves StatusWarning
        /// unchanged.
        /// </summary>
        public string StatusWarningHex
        {
            get => ColorHelper.ToHex(StatusWarning);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    StatusWarning = c;
                }
            }
        }

        public Color StatusError
        {
            get => _statusError;
            set
            {
                if (SetAndNotify(ref _statusError, value))
                {
                    NotifyOfPropertyChange(nameof(StatusErrorHex));
                }
            }
        }

        public string StatusErrorHex
        {
            get => ColorHelper.ToHex(StatusError);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    StatusError = c;
                }
            }
        }

        public Color UpdatedHighlight
        {
            get => _updatedHighlight;
            set
            {
                if (SetAndNotify(ref _updatedHighlight, value))
                {
                    NotifyOfPropertyChange(nameof(UpdatedHighlightHex));
                }
            }
        }

        public string UpdatedHighlightHex
        {
            get => ColorHelper.ToHex(UpdatedHighlight);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    UpdatedHighlight = c;
                }
            }
        }

        public Color HolidayButton
        {
            get => _holidayButton;
            set
            {
                if (SetAndNotify(ref _holidayButton, value))
                {
                    NotifyOfPropertyChange(nameof(HolidayButtonHex));
                }
            }
        }

        /// <summary>
        /// Last color in the set; colors outside these thirteen are never read or written by this
        /// view model.
        /// </summary>
        public string HolidayButtonHex
        {
            get => ColorHelper.ToHex(HolidayButton);
            set
            {
                if (ColorHelper.TryFromHex(value, out var c))
                {
                    HolidayButton = c;
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Set once in the constructor; ApplyPresetCommand takes the preset name from the command
        /// parameter.
        /// </summary>
        public ICommand ApplyPresetCommand { get; }
        public ICommand SaveConfigurationCommand { get; }
        public ICommand LoadConfigurationCommand { get; }
        public ICommand ResetToDefaultsCommand { get; }

        /// <summary>
        /// The per-color commands come in Apply/Reset pairs that differ only in the property they
        /// touch, all routed through ApplyColor and ResetColor.
        /// </summary>
        public ICommand ApplyAccentPrimaryCommand { get; }
        public ICommand ResetAccentPrimaryCommand { get; }

        public ICommand ApplyAccentSecondaryCommand { get; }
        public ICommand ResetAccentSecondaryCommand { get; }

        public ICommand ApplyAccentPressedCommand { get; }
        public ICommand ResetAccentPressedCommand { get; }

        public ICommand ApplyBackgroundPrimaryCommand { get; }
        public ICommand ResetBackgroundPrimaryCommand { get; }

        public ICommand ApplyBackgroundSecondaryCommand { get; }
        public ICommand ResetBackgroundSecondaryCommand { get; }

        public ICommand ApplyBackgroundTertiaryCommand { get; }
        public ICommand ResetBackgroundTertiaryCommand { get; }

        public ICommand ApplyTextPrimaryCommand { get; }
        public ICommand ResetTextPrimaryCommand { get; }

        public ICommand ApplyTextSecondaryCommand { get; }
        public ICommand ResetTextSecondaryCommand { get; }

        public ICommand ApplyBackgroundDarkCommand { get; }
        public ICommand ResetBackgroundDarkCommand { get; }

        public ICommand ApplyStatusWarningCommand { get; }
        public ICommand ResetStatusWarningCommand { get; }

        public ICommand ApplyStatusErrorCommand { get; }
        public ICommand ResetStatusErrorCommand { get; }

        public ICommand ApplyUpdatedHighlightCommand { get; }
        public ICommand ResetUpdatedHighlightCommand { get; }

        public ICommand ApplyHolidayButtonCommand { get; }
        public ICommand ResetHolidayButtonCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the thirteen colors into the bound properties only; window geometry and the
        /// snapshot are left untouched, so callers must refresh _originalConfig themselves where
        /// needed.
        /// </summary>
        private void LoadFromConfiguration(ThemeConfiguration config)
        {
            AccentPrimary = config.AccentPrimary;
            AccentSecondary = config.AccentSecondary;
            AccentPressed = config.AccentPressed;

            BackgroundPrimary = config.BackgroundPrimary;
            BackgroundSecondary = config.BackgroundSecondary;
            BackgroundTertiary = config.BackgroundTertiary;

            TextPrimary = config.TextPrimary;
            TextSecondary = config.TextSecondary;

            BackgroundDark = config.BackgroundDark;

            StatusWarning = config.StatusWarning;
            StatusError = config.StatusError;
            UpdatedHighlight = config.UpdatedHighlight;
            HolidayButton = config.HolidayButton;
        }

        /// <summary>
        /// On success the whole configuration is replaced and the preset becomes the new Reset
        /// baseline; on failure nothing changes except the status text.
        /// </summary>
        private void ApplyPreset(string? presetName)
        {
            // A null return is treated as an unknown preset name.
            var preset = _configService.GetPreset(presetName);
            if (preset != null)
            {
                // Applied to the service before the properties are refreshed, so the window shows
                // what is actually active.
                _configService.ApplyConfiguration(preset);
                LoadFromConfiguration(preset);
                // The clone keeps the baseline separate from the instance just handed to
                // ApplyConfiguration.
                _originalConfig = (ThemeConfiguration)preset.Clone();
                StatusMessage = $"Применён пресет: {presetName}";
            }
            else
            {
                StatusMessage = $"Пресет не найден: {presetName}";
            }
        }

        /// <summary>
        /// Exceptions from the service are caught and shown as status text, so a failed save does
        /// not escape the command.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                // Passes null for the argument instead of choosing a location in this class; the
                // status text then names %AppData% as where the configuration was saved.
                _configService.SaveConfiguration(null);
                StatusMessage = "Конфигурация сохранена в %AppData%";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Ошибка сохранения: {ex.Message}";
            }
        }

        /// <summary>
        /// A null result from the service is reported as a missing file; this method has no
        /// try/catch, so exceptions thrown by LoadConfiguration leave the command unhandled here.
        /// </summary>
        private void LoadConfiguration()
        {
            var loaded = _configService.LoadConfiguration(null);
            if (loaded != null)
            {
                _configService.ApplyConfiguration(loaded);
                LoadFromConfiguration(loaded);
                // The loaded configuration becomes the new Reset baseline, so per-color resets
                // return to the file's values rather than to those from before the load.
                _originalConfig = (ThemeConfiguration)loaded.Clone();
                StatusMessage = "Конфигурация загружена";
            }
            else
            {
                StatusMessage = "Файл конфигурации не найден";
            }
        }

        /// <summary>
        /// The service resets itself, then this view model reads its Current back, so the shown
        /// colors and the snapshot both match the defaults the service chose.
        /// </summary>
        private void ResetToDefaults()
        {
            _configService.ResetToDefaults();
            LoadFromConfiguration(_configService.Current);
            _originalConfig = (ThemeConfiguration)_configService.Current.Clone();
            StatusMessage = "Сброшено к значениям по умолчанию";
        }

        /// <summary>
        /// Applies a change to a copy rather than to Current, so the service receives a complete
        /// new configuration. Each call starts from the service's state, not from the view model,
        /// so edits to other colors that were never applied are not sent along.
        /// </summary>
        private void ApplyColor(Action<ThemeConfiguration> setColor)
        {
            var config = (ThemeConfiguration)_configService.Current.Clone();
            // The delegate mutates only the clone; for Reset delegates it also assigns the view
            // model property first.
            setColor(config);
            _configService.ApplyConfiguration(config);
            // The same text is shown for both Apply and Reset, and ResetColor overwrites it right
            // away.
            StatusMessage = "Цвет применён";
        }

        /// <summary>
        /// A thin wrapper: the reset delegate already picks the snapshot value, so the apply path
        /// is reused and only the status text differs.
        /// </summary>
        private void ResetColor(Action<ThemeConfiguration> resetColor)
        {
            ApplyColor(resetColor);
            // Runs after ApplyColor has set its own message, so the reset text is the one left
            // visible.
            StatusMessage = "Цвет сброшен";
        }

        #endregion
    }


}
