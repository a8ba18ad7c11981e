/*
 * Lists game version folders from the local cache and version entries from the remote
 * configuration, then puts any "Shared" entry first and sorts the rest with
 * Talritra.Version.Compare. Names containing a dot count as versions and are normalized, while
 * other non-empty names are kept as special keys. The class also picks the highest dotted version
 * and reads the active client's installed version as "Major.Minor.Build.0". Each public lookup
 * catches its own exceptions, logs them through the one injected logger, and returns an empty list
 * or null instead of throwing.
 */
using Talritra;
using Talritra.Model;
using Most.Common.Services.AutoupdateServise;
using Most.Configuration.Model.Raw;
using Most.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.ModUpdateDataProvider
{
    public class VersionChecker : IVersionChecker
    {
        private readonly IModUpdateDataProviderLogger _logger;

        /// <summary>
        /// Throws ArgumentNullException when no logger is given, so every later method can log
        /// without null checks.
        /// </summary>
        public VersionChecker(IModUpdateDataProviderLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns folder names under ".Cache", "Shared" first, then the rest in ascending
        /// Talritra.Version.Compare order; any failure yields an empty list.
        /// </summary>
        public List<string> FindAllLocalVersions()
        {
            try
            {
                // The cache is the ".Cache" folder under the configured storage root, and each of
                // its subfolder names is a candidate version.
                string cachePath = Talritra.Factory.Path.Combine(new string[] { Most.Configuration.Storage.Raw.Storage.Path, ".Cache" });
                if (string.IsNullOrEmpty(cachePath) || !Directory.Exists(cachePath))
                {
                    _logger.LogError($"Путь к кэшу '{cachePath}' не найден.");
                    return new List<string>();
                }

                var localVersions = new List<string>();
                foreach (string dir in Directory.GetDirectories(cachePath))
                {
                    string dirName = System.IO.Path.GetFileName(dir);
                    if (IsValidVersion(dirName))
                    {
                        // A normalization failure skips only that folder, and the other folders
                        // are still listed.
                        try
                        {
                            string normalizedVersion = Talritra.Version.Normalize(dirName);
                            if (!string.IsNullOrEmpty(normalizedVersion))
                            {
                                localVersions.Add(normalizedVersion);
                            }
                            else
                            {
                                // If Normalize returns null or empty, the raw folder name is kept
                                // instead.
                                localVersions.Add(dirName);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"Ошибка нормализации версии '{dirName}': {ex.Message}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(dirName))
                    {
                        // Non-dotted names such as "Shared" or "Videos" are added here unchanged
                        // and are split out below.
                        localVersions.Add(dirName);
                    }
                }

                var sharedVersions = localVersions.Where(v => string.Equals(v, "Shared", StringComparison.OrdinalIgnoreCase)).ToList();
                // "Videos" is dropped entirely, and any other non-dotted names are sorted together
                // with real versions by the same comparer.
                var otherVersions = localVersions
                    .Where(v => !string.Equals(v, "Shared", StringComparison.OrdinalIgnoreCase) && !string.Equals(v, "Videos", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(v => v, Comparer<string>.Create(Talritra.Version.Compare))
                    .ToList();
                return sharedVersions.Concat(otherVersions).ToList();
            }
            catch (Exception ex)
            {
                // This also catches failures from listing the directory itself, such as an access
                // error.
                _logger.LogError($"Ошибка при поиске локальных версий: {ex}");
                return new List<string>();
            }
        }

        public async Task<List<string>> FindAllRemoteVersionsAsync(CancellationToken cancellationToken)
{
    try
    {
        _logger.Log("Поиск всех удаленных версий.");
        // Переносим все блокирующие вызовы в фоновый поток
        var remotePoint = await Task.Run(() =>
        {
            // Cancellation is checked only before the load starts, because Configurations.Load
            // receives no token and runs to completion once begun.
            cancellationToken.ThrowIfCancellationRequested();
            // The WebClient is disposed as soon as the configurations are loaded.
            using (var webClient = new WebClient())
            {
                return Most.Web.Configurations.Load(webClient);
            }
        }, cancellationToken).ConfigureAwait(false);

        // A null or empty configuration set is logged as a normal message, not an error, and gives
        // an empty list.
        if (remotePoint == null || remotePoint.Count == 0)
        {
            _logger.Log("Remote конфигурации не найдены или пусты.");
            return new List<string>();
        }

        var remoteVersions = new List<string>();
        foreach (var config in remotePoint)
        {
            if (IsValidVersion(config.Version))
            {
                // Unlike the local scan, there is no per-entry catch and no raw-name fallback, so
                // a Normalize exception reaches the outer catch and empties the whole result.
                remoteVersions.Add(Talritra.Version.Normalize(config.Version));
            }
            else if (!string.IsNullOrEmpty(config.Version))
            {
                remoteVersions.Add(config.Version);
                _logger.Log($"Добавлена удаленная специальная версия/ключ: '{config.Version}'");
            }
        }

        // The layout matches the local list, except that "Videos" is not removed here.
        return remoteVersions.Where(v => string.Equals(v, "Shared", StringComparison.OrdinalIgnoreCase))
            .Concat(remoteVersions
                .Where(v => !string.Equals(v, "Shared", StringComparison.OrdinalIgnoreCase))
                .OrderBy(v => v, Comparer<string>.Create((v1, v2) => Talritra.Version.Compare(v1, v2))))
            .ToList();
    }
    catch (Exception ex)
    {
        // A cancelled request also ends here, so callers get an empty list rather than an
        // OperationCanceledException.
        _logger.LogError($"Ошибка при поиске remote версий: {ex.Message}");
        return new List<string>();
    }
}

        public string GetMaxValidVersion(List<string> versions)
        {
            if (versions == null) return null;
            // Only dotted names qualify, so special keys never win. Because the order is
            // ascending, LastOrDefault gives the largest, and a list that is empty or holds only
            // special keys gives null. For example, ["Shared", "Videos", "1.2"] yields "1.2".
            return versions
                .Where(v => !string.Equals(v, "Shared", StringComparison.OrdinalIgnoreCase) && IsValidVersion(v))
                .OrderBy(v => v, Comparer<string>.Create((v1, v2) => Talritra.Version.Compare(v1, v2)))
                .LastOrDefault();
        }

        /// <summary>
        /// This uses the same comparer as the sorting in this class, so its results agree with the
        /// list order.
        /// </summary>
        public int CompareVersions(string version1, string version2)
        {
            return Talritra.Version.Compare(version1, version2);
        }

        public async Task<string> GetInstalledClientVersionAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    string[] paths = Talritra.Storage.ProgramData.TalritraGroup.GameCenter.apps.game.GetPaths;
                    // The paths only decide whether to try at all; the version itself is read from
                    // the active client's own Path.
                    if (paths != null && paths.Length > 0)
                    {
                        Talritra.Factory.Extensions.GetInstalledVersionName(((Client)Context.MainView.Clients.Model.Active).Path, out System.Version installedVersion);
                        string clientVersion = $"{installedVersion.Major}.{installedVersion.Minor}.{installedVersion.Build}.0";
                        if (!string.IsNullOrEmpty(clientVersion))
                        {
                            return clientVersion;
                        }
                        else
                        {
                            _logger.Log("Не удалось прочитать версию из 'https://csis.tanki.su/csis/wowsru/'.");
                        }
                    }
                    else
                    {
                        _logger.Log("Не найдены пути к установленному клиенту игры.");
                    }
                    return null;
                });
            }
            catch (Exception ex)
            {
                // A failed cast of the active client, or an unreadable version, ends here and
                // yields null.
                _logger.LogError($"Ошибка при получении версии клиента: {ex.Message}");
                return null;
            }
        }

        private bool IsValidVersion(string version)
        {
            // For example, "1.2" is a version, while "Shared", "Videos" and "" are not.
            return !string.IsNullOrEmpty(version) &&
                   !string.Equals(version, "Shared", StringComparison.OrdinalIgnoreCase) &&
                   version.Contains(".");
        }
    }
}
