/*
 * Holds the user's application settings, serialised with Newtonsoft.Json, and raises
 * PropertyChanged whenever a setter receives a different value. Plain options are stored as they
 * are. The report archive password is kept only as stored text: DefaultReportArchivePassword
 * encrypts on set and decrypts on get through the SettingsService found by the service locator. A
 * private JSON property carries that text to and from the file. Clone copies every value,
 * including the stored password text, without decrypting it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Most.Engine.Model
{
    /// <summary>
    /// Настройки приложения
    /// </summary>
    public class Settings : ICloneable, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// These initialisers are the defaults for a new instance and for any property absent from
        /// JSON being read.
        /// </summary>
        private bool _autoUpdateMods = false;
        private bool _minimizeToTrayInsteadClosing = false;
        private bool _deleteModConfigurationFilesOnInstall = true;
        /// <summary>
        /// The encrypted text reaches the file only through EncryptedReportPasswordJson.
        /// </summary>
        [JsonIgnore]
        private string _encryptedReportPassword;
        private bool _enableStartup = true; // Запуск при старте операционной системы Windows
        private bool _showHolidayDecorations = true;
        /// <summary>
        /// 30 * 60_000 ms = 1,800,000 ms, which is 30 minutes. The setter accepts any int.
        /// </summary>
        private int _autoUpdateInterval = 30 * 60_000;
        private Guid _appliedPreset = Guid.Empty;
        #endregion
  
        public bool AutoUpdateMods
        {
            get => _autoUpdateMods;
            set
            {
                // Each setter compares before writing, so assigning the current value raises no
                // PropertyChanged. CallerMemberName supplies the property name.
                if (_autoUpdateMods != value)
                {
                    _autoUpdateMods = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool MinimizeToTrayInsteadClosing
        {
            get => _minimizeToTrayInsteadClosing;
            set
            {
                if (_minimizeToTrayInsteadClosing != value)
                {
                    _minimizeToTrayInsteadClosing = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DeleteModConfigurationFilesOnInstall
        {
            get => _deleteModConfigurationFilesOnInstall;
            set
            {
                if (_deleteModConfigurationFilesOnInstall != value)
                {
                    _deleteModConfigurationFilesOnInstall = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Интервал автоматической проверки обновлений модификаций в мс
        /// Значение по умолчанию 30 минут
        /// </summary>
        public int AutoUpdateInterval
        {
            get => _autoUpdateInterval;
            set
            {
                if (_autoUpdateInterval != value)
                {
                    _autoUpdateInterval = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Запуск при старте операционной системы Windows.
        /// Значение по умолчанию true (запуск при старте ОС)
        /// </summary>
        public bool EnableStartup
        {
            get => _enableStartup;
            set
            {
                if (_enableStartup != value)
                {
                    _enableStartup = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Показывать новогодние декокрации простом смертным
        /// </summary>
        public bool ShowHolidayDecorations
        {
            get => _showHolidayDecorations;
            set
            {
                if (_showHolidayDecorations != value)
                {
                    _showHolidayDecorations = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Id of the preset the user applied last; Guid.Empty when none is applied.
        /// </summary>
        public Guid AppliedPreset
        {
            get => _appliedPreset;
            set
            {
                if (_appliedPreset != value)
                {
                    _appliedPreset = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Secure Properties

        /// <summary>
        /// Пароль для защиты архива (в зашифрованном виде)
        /// </summary>
        [JsonIgnore]
        public string DefaultReportArchivePassword
        {
            get
            {
                // An empty or null stored value yields the built-in default password without
                // touching the service.
                if (string.IsNullOrEmpty(_encryptedReportPassword))
                    return "<default-report-archive-password>";

                try
                {
                    // Используем сервис для дешифрования
                    var settingsService = Talritra.ServiceLocator.GetService<Services.ISettingsService>() as Services.SettingsService;
                    if (settingsService != null)
                    {
                        // Unprotect returns null instead of throwing when decryption fails, so
                        // this getter can return null as well as the fallback password.
                        return settingsService.Unprotect(_encryptedReportPassword);
                    }

                    Talritra.Logger.Log("[Settings] Предупреждение: SettingsService недоступен для дешифровки пароля.");
                    return "<fallback-report-archive-password>";
                }
                catch (Exception ex)
                {
                    Talritra.Logger.Log($"[Settings] Ошибка при дешифровке пароля: {ex.Message}. Используется пароль по умолчанию.");
                    // В случае ошибки возвращаем пароль по умолчанию
                    return "<fallback-report-archive-password>";
                }
            }
            set
            {
                try
                {
                    // Используем сервис для шифрования
                    var settingsService = Talritra.ServiceLocator.GetService<Services.ISettingsService>() as Services.SettingsService;
                    if (settingsService != null)
                    {
                        // Protect returns null for an empty value or a failed encryption. That
                        // clears the stored text, so the getter then yields the default password.
                        _encryptedReportPassword = settingsService.Protect(value);
                    }
                    else
                    {
                        Talritra.Logger.Log("[Settings] Предупреждение: SettingsService недоступен для шифровки пароля. Пароль сохранен в открытом виде.");
                        // Without the service, or when it throws, the value is stored as given.
                        // The getter will later pass that text to Unprotect as if it were
                        // encrypted.
                        _encryptedReportPassword = value; // Сохраняем как есть, но логируем предупреждение
                    }
                }
                catch (Exception ex)
                {
                    Talritra.Logger.Log($"[Settings] Ошибка при шифровке пароля: {ex.Message}. Пароль сохранен в открытом виде.");
                    _encryptedReportPassword = value; // В случае ошибки сохраняем как есть
                }
            }
        }

        /// <summary>
        /// Свойство для JSON-сериализации/десериализации зашифрованного пароля
        /// </summary>
        [JsonProperty("encryptedReportPassword")]
        private string EncryptedReportPasswordJson
        {
            get => _encryptedReportPassword;
            set => _encryptedReportPassword = value;
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region ICloneable Implementation

        /// <summary>
        /// Создает неглубокую копию настроек
        /// </summary>
        public Settings Clone()
        {
            // The setters raise PropertyChanged only on the new object, which has no subscribers
            // yet. The password goes through the JSON property, so the stored text is copied
            // without a decrypt and encrypt round trip.
            return new Settings
            {
                AutoUpdateMods = this.AutoUpdateMods,
                MinimizeToTrayInsteadClosing = this.MinimizeToTrayInsteadClosing,
                DeleteModConfigurationFilesOnInstall = this.DeleteModConfigurationFilesOnInstall,
                EncryptedReportPasswordJson = this.EncryptedReportPasswordJson,
                AutoUpdateInterval = this.AutoUpdateInterval,
                EnableStartup = this.EnableStartup,
                ShowHolidayDecorations = this.ShowHolidayDecorations,
                AppliedPreset = this.AppliedPreset
            };
        }

        /// <summary>
        /// Lets ICloneable callers receive the same copy as the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
