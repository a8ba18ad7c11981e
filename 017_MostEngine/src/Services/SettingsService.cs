/*
 * Loads and saves the application Settings as indented camel-case JSON in settings_mk.json under
 * Folder. One lock guards the state, and the file is replaced through a temporary copy. The
 * constructor fixes the path, creates the folder and loads, writing defaults when no file exists;
 * a corrupt file is backed up and defaults are used in memory. Saving stores the object, raises
 * SettingsChanged and gives a clone to one named client. The service also wraps current-user DPAPI
 * Protect and Unprotect for Settings and owns a lazily created WebView2 environment whose data
 * folder sits beside the settings file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Talritra;
using Most.Engine.Model;
using Most.Engine.Services;

namespace Most.Engine.Services
{
    /// <summary>
    /// Реализация потокобезопасного сервиса настроек с полной обработкой ошибок
    /// </summary>
    public class SettingsService : ISettingsService, IDisposable
    {
        /// <summary>
        /// Fixed at construction to Folder\settings_mk.json and never changed afterwards.
        /// </summary>
        private readonly string _settingsFilePath;

        /// <summary>
        /// Setting: the folder settings_mk.json is kept in (LocalApplicationData\Most); a service
        /// made afterwards uses the new folder.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Most");

        /// <summary>
        /// The folder of the settings file.
        /// </summary>
        public string SettingsDirectory => Path.GetDirectoryName(_settingsFilePath);
        /// <summary>
        /// LoadSettings and SaveSettings change this under _lockObject.
        /// </summary>
        private Settings _currentSettings;
        private bool _disposed;
        /// <summary>
        /// Passed as the optional entropy to both Protect and Unprotect. Text protected with one
        /// value cannot be unprotected with another, so changing it makes previously stored
        /// passwords unreadable.
        /// </summary>
        private static readonly byte[] DPAPIEntropy = Encoding.UTF8.GetBytes("DPAPI_ENTROPY_PLACEHOLDER");

        #region Events

        /// <summary>
        /// Событие изменения настроек
        /// </summary>
        public event EventHandler<Settings> SettingsChanged;

        #endregion

        #region Private Fields

        /// <summary>
        /// A single monitor covers loading, saving and reading CurrentSettings. Monitor locks are
        /// re-entrant, which lets LoadSettings call SaveSettings while holding it.
        /// </summary>
        private readonly object _lockObject = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Инициализирует новый экземпляр сервиса настроек
        /// </summary>
        public SettingsService()
        {
            try
            {
                _settingsFilePath = Path.Combine(
                    Folder,
                    "settings_mk.json");

                // Создаем директорию, если она не существует
                var directoryPath = Path.GetDirectoryName(_settingsFilePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // LoadSettings handles its own errors, including a failed first save, so this
                // catch sees only path and folder failures.
                LoadSettings();
            }
            catch (Exception ex)
            {
                // Логируем критическую ошибку и создаем настройки по умолчанию
                Logger.Log($"[SaveSettings] Критическая ошибка инициализации SettingsService", ex);
                _currentSettings = new Settings();
            }
        }

        /// <summary>
        /// Получает текущие настройки
        /// </summary>
        public Settings CurrentSettings
        {
            get
            {
                lock (_lockObject)
                {
                    // Returns the live object, not a copy, so a caller that changes it changes the
                    // service's state outside the lock.
                    return _currentSettings ?? new Settings();
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Сохраняет настройки в файл
        /// </summary>
        public void SaveSettings(Settings settings, Client specificClient = null)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            lock (_lockObject)
            {
                try
                {
                    // NullValueHandling.Ignore omits encryptedReportPassword from the file when no
                    // password is stored.
                    var serializerSettings = new JsonSerializerSettings
                    {
                        Formatting = Formatting.Indented,
                        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = NullValueHandling.Ignore,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    };

                    var json = JsonConvert.SerializeObject(settings, serializerSettings);

                    // Атомарная запись через временный файл
                    var tempPath = _settingsFilePath + ".tmp";
                    // Writing to settings_mk.json.tmp first means a failure while writing leaves
                    // the old file intact. File.Replace then swaps the new file in, and File.Move
                    // covers the first save when there is nothing to replace. The null third
                    // argument keeps no backup of the replaced file.
                    File.WriteAllText(tempPath, json);

                    // Атомарная операция перемещения
                    if (File.Exists(_settingsFilePath))
                    {
                        File.Replace(tempPath, _settingsFilePath, null);
                    }
                    else
                    {
                        File.Move(tempPath, _settingsFilePath);
                    }

                    // State changes only after the file is in place. The event and the client
                    // update run inside the lock.
                    _currentSettings = settings;
                    OnSettingsChanged(settings);
                    UpdateClientsSettings(settings, specificClient);

                    Logger.Log($"[SaveSettings] Настройки успешно сохранены");
                }
                catch (Exception ex)
                {
                    Logger.Log($"[SaveSettings] Ошибка при сохранении настроек: {ex.Message}");
                    // Any write or handler failure surfaces as InvalidOperationException with the
                    // cause as the inner exception. If a SettingsChanged handler threw,
                    // _currentSettings has already been updated.
                    throw new InvalidOperationException($"[SaveSettings] Не удалось сохранить настройки", ex);
                }
            }
        }

        /// <summary>
        /// Загружает настройки из файла
        /// </summary>
        public void LoadSettings()
        {
            lock (_lockObject)
            {
                try
                {
                    if (!File.Exists(_settingsFilePath))
                    {
                        // A missing file is created at once with defaults. If that save fails, the
                        // catch below still leaves defaults in memory.
                        _currentSettings = new Settings();
                        SaveSettings(_currentSettings);
                        return;
                    }

                    var json = File.ReadAllText(_settingsFilePath);

                    // Read without the camel-case resolver used for writing. Newtonsoft matches
                    // property names case-insensitively, so the camel-case keys still bind.
                    _currentSettings = JsonConvert.DeserializeObject<Settings>(json);

                    // Если десериализация вернула null, создаем настройки по умолчанию
                    _currentSettings = _currentSettings ?? new Settings();

                    Logger.Log($"[LoadSettings] Настройки успешно загружены");
                }
                catch (JsonException ex)
                {
                    // A corrupt file is copied to a timestamped backup and defaults are used in
                    // memory. The corrupt file stays in place until the next save replaces it.
                    Logger.Log($"[LoadSettings] Ошибка формата JSON: {ex.Message}");

                    // Создаем backup поврежденного файла
                    CreateBackup();
                    _currentSettings = new Settings();
                }
                catch (Exception ex)
                {
                    Logger.Log($"[LoadSettings] Ошибка при загрузке настроек: {ex.Message}");
                    _currentSettings = new Settings();
                }
            }
        }

        /// <summary>
        /// Патчит настройки
        /// </summary>
        public void UpdateClientsSettings(Settings settings, Client specificClient = null)
        {
            if (settings == null)
                return;

            try
            {
                // Обновляем только указанный клиент
                if (specificClient != null)
                {
                    // Only the named client is updated, and it receives its own clone so later
                    // edits to either object do not reach the other. When no client is given,
                    // nothing happens.
                    specificClient.Settings = settings.Clone();
                    Logger.Log($"[UpdateClientsSettings] Настройки клиента обновлены");
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[UpdateClientsSettings] Ошибка при обновлении настроек клиента: {ex.Message}");
            }
        }

        /// <summary>
        /// Вызывает событие изменения настроек
        /// </summary>
        protected virtual void OnSettingsChanged(Settings newSettings)
        {
            SettingsChanged?.Invoke(this, newSettings);
        }

        /// <summary>
        /// Создает резервную копию файла настроек
        /// </summary>
        private void CreateBackup()
        {
            try
            {
                if (File.Exists(_settingsFilePath))
                {
                    // The timestamp has one-second resolution. A second backup within the same
                    // second makes File.Copy throw because the target exists, and that is only
                    // logged.
                    var backupPath = _settingsFilePath + $".backup.{DateTime.Now:yyyyMMddHHmmss}";
                    File.Copy(_settingsFilePath, backupPath);
                    Logger.Log($"Создана резервная копия настроек: {backupPath}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Не удалось создать резервную копию: {ex.Message}");
            }
        }

        /// <summary>
        /// Шифрует данные с использованием DPAPI
        /// </summary>
        public string Protect(string data)
        {
            // Null or empty input returns null, as does any failure, so a caller cannot tell an
            // empty value from an error.
            if (string.IsNullOrEmpty(data))
                return null;

            try
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(data);
                byte[] encryptedBytes = ProtectedData.Protect(
                    dataBytes,
                    DPAPIEntropy,
                    DataProtectionScope.CurrentUser
                );
                // DPAPI output is binary, so it is stored as Base64. Unprotect reverses both steps
                // and succeeds only for the same Windows user.
                return Convert.ToBase64String(encryptedBytes);
            }
            catch (Exception ex)
            {
                Logger.Log($"[SettingsService] Ошибка шифрования данных DPAPI: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Дешифрует данные с использованием DPAPI
        /// </summary>
        public string Unprotect(string protectedData)
        {
            if (string.IsNullOrEmpty(protectedData))
                return null;

            try
            {
                // Invalid Base64, a different user or a different entropy all end in the catch and
                // return null.
                byte[] encryptedBytes = Convert.FromBase64String(protectedData);
                byte[] decryptedBytes = ProtectedData.Unprotect(
                    encryptedBytes,
                    DPAPIEntropy,
                    DataProtectionScope.CurrentUser
                );
                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                Logger.Log($"[SettingsService] Ошибка дешифровки данных DPAPI: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The embedded browser's data folder, beside the settings file.
        /// </summary>
        public string UserDataFolder => Path.Combine(SettingsDirectory, "WebView2");

        /// <summary>
        /// A plain cached field, not guarded by _lockObject.
        /// </summary>
        private Microsoft.Web.WebView2.Core.CoreWebView2Environment _webViewSettingsEnvironment;

        /// <summary>
        /// Made on first use, on the calling (UI) thread, with its data in UserDataFolder. The
        /// creation completes through that thread's messages, so they keep being pumped while it
        /// runs.
        /// </summary>
        public Microsoft.Web.WebView2.Core.CoreWebView2Environment WebViewSettingsEnvironment
        {
            get
            {
                if (_webViewSettingsEnvironment == null)
                {
                    // A null browser folder makes WebView2 use the installed runtime.
                    var creation = Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, UserDataFolder);
                    var frame = new System.Windows.Threading.DispatcherFrame();
                    // The continuation ends the nested frame when creation finishes, whether it
                    // succeeds or fails. GetResult then returns the environment or rethrows the
                    // creation error, which leaves the cache empty so the next call tries again.
                    creation.ContinueWith(_ => frame.Continue = false);
                    System.Windows.Threading.Dispatcher.PushFrame(frame);
                    _webViewSettingsEnvironment = creation.GetAwaiter().GetResult();
                }

                return _webViewSettingsEnvironment;
            }
        }

        /// <summary>
        /// A signed-in user keeps the folder; otherwise it is removed. A folder still in use by a
        /// running browser is only logged.
        /// </summary>
        public void DeleteUserDataFolder(bool isUserAuthenticated)
        {
            if (isUserAuthenticated)
                return;

            try
            {
                if (Directory.Exists(UserDataFolder))
                {
                    // Deletes the folder and everything below it.
                    Directory.Delete(UserDataFolder, true);
                    Logger.Log($"[SettingsService] Папка данных браузера удалена: {UserDataFolder}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[SettingsService] Не удалось удалить папку данных браузера {UserDataFolder}", ex);
            }
        }
        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Dispose only detaches the SettingsChanged handlers. Other members do not consult
                // _disposed, so the service keeps working afterwards.
                SettingsChanged = null;
            }
        }
        #endregion
    }
}
