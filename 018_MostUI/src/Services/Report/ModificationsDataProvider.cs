/*
 * Builds the text of an installed-modifications report in memory and reports the active client's
 * path, both for a report generator. Each public call goes through GetClientAsync, which asks
 * GetModificationsViewAsync for a modifications view and walks from it through its handler and
 * install view to the client. The view is cached in a field alongside an initialized flag. The
 * flag is set on the first lookup from the main window and cleared by ResetCache. Failures are
 * logged and turned into an empty string or null rather than thrown, so callers get empty output
 * instead of exceptions.
 */
using Most.Engine.Model;
using Most.Common.Services.ReportServices;
using System;
using System.Threading;
using Talritra;
using System.Threading.Tasks;
using Most.UI.Helpers;
using Most.UI.View;
using Most.UI.Model;
using static Talritra.Model.PlatformTypeExtensions;

namespace Most.UI.Services.Report
{
    /// <summary>
    /// Реализация данных об установленных модификациях для генератора отчетов
    /// В WPF версии использует Modifications.View для получения данных об установке
    /// </summary>
    public class ModificationsDataProvider : IModificationsDataProvider
    {
        /// <summary>
        /// Cached view; the flag below decides whether it may be returned without a new lookup.
        /// </summary>
        private ModificationsView _cachedModificationsView;
        /// <summary>
        /// Set only after a lookup from the main window, so a view passed to the constructor is not
        /// returned until that lookup has run and overwritten the field.
        /// </summary>
        private bool _isViewInitialized;

        public ModificationsDataProvider(ModificationsView modificationsView)
        {
            _cachedModificationsView = modificationsView;
            Logger.Log($"ModificationsDataProvider создан. Modifications.View: {modificationsView != null}");
        }

        /// <summary>
        /// Генерирует содержимое installedMods.txt в памяти
        /// </summary>
        public async Task<string> GenerateInstalledModsLogAsync(CancellationToken cancellationToken)
        {
            try
            {
                var client = await GetClientAsync();
                // A null client covers both a broken view chain and an exception caught inside
                // GetClientAsync.
                if (client == null)
                {
                    Logger.Log("Не удалось получить клиент для генерации лога модов");
                    return string.Empty;
                }

                // Создаем модель групп модификаций
                var model = new ModificationGroupsModel();
                // Lists the installed set of the client.
                model.FillGroup(
                    configuration: client.Configuration,
                    modifications: client.Modifications.Actual,
                    client: client);

                if (model != null)
                {
                    // The report combines the client's title, localized platform name, path and
                    // the timestamp of the actual modification set with the groups filled above.
                    var modificationsInfo = Most.UI.Helpers.ModificationsReportHelper.GetModificationsInfo(
                        client.Title,
                        client.Platform.LocalizedName(),
                        client.Path,
                        client.Modifications.Actual.Timestamp,
                        model);

                    var content = modificationsInfo.ToString();

                    // The logged size is computed from the string's character count.
                    Logger.Log($"Содержимое installedMods.txt сгенерировано в памяти: {Most.Common.Utilites.FileSizeFormatter.FormatBytesRussian(content.Length)}");
                    return content;
                }
                else
                {
                    Logger.Log("Не удалось получить данные об установленных модах");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка генерации installedMods.txt: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Получает путь к клиенту
        /// </summary>
        public async Task<string> GetPathToClientAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The token is checked before the lookup; an OperationCanceledException is caught
                // below like any other error and yields an empty path.
                cancellationToken.ThrowIfCancellationRequested();
                var client = await GetClientAsync(cancellationToken);
                return client?.Path ?? string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка получения пути к клиенту: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Получает текущий клиент
        /// </summary>
        private async Task<Client> GetClientAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var modificationsView = await GetModificationsViewAsync(cancellationToken);
                // Any missing link in the chain, from the view down to the install view, yields
                // null instead of an exception.
                return modificationsView?.Handler?.Install?.View?.Client;
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка получения клиента: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Получает View для работы с модификациями
        /// Использует кэшированный View или берет его из главного окна
        /// </summary>
        private async Task<ModificationsView> GetModificationsViewAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Both conditions are needed: if the main window had no modifications view, the flag
            // is true but the field is null, so the next call looks again.
            if (_isViewInitialized && _cachedModificationsView != null)
            {
                // Awaiting Task.FromResult completes at once; no asynchronous work happens in this
                // method.
                return await Task.FromResult(_cachedModificationsView);
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var mainView = Context.MainView;
                _cachedModificationsView = mainView?.Modifications;
                _isViewInitialized = true;
                return await Task.FromResult(_cachedModificationsView);
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка получения Modifications.View: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Сбрасывает кэш View
        /// </summary>
        public void ResetCache()
        {
            // After a reset the next call reads the view from the main window again, even if one
            // was supplied to the constructor.
            _cachedModificationsView = null;
            _isViewInitialized = false;
        }
    }
}
