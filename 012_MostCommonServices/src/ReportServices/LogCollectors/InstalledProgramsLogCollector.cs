/*
 * Builds a plain-text table of installed Windows programs from the registry's uninstall keys and
 * returns it as a report file. CollectAsync runs CollectInstalledProgramsInfo on a thread-pool
 * task, then wraps the returned string in a LogCollectionResult named by FileName. If that string
 * is null or empty, a placeholder text is used instead. The helper reads three hive and subkey
 * locations and keeps a name, version and install date for each subkey that has a DisplayName. It
 * then sorts these rows and pads them into aligned columns. Cancellation is checked between most
 * steps and ends in a null result, not in error text.
 */
using Talritra;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    /// <summary>
    /// Сборщик информации об установленных программах Windows
    /// </summary>
    public class InstalledProgramsLogCollector : ILogCollector
    {
        /// <summary>
        /// Name under which the collected text is stored; the placeholder and error results use it
        /// too.
        /// </summary>
        public string FileName => "InstalledPrograms.txt";
        public string Description => "Список установленных программ";

        /// <summary>
        /// Returns null when cancelled and a result with the exception message when anything else
        /// throws. In every other case it returns a result that carries some text.
        /// </summary>
        public async Task<LogCollectionResult> CollectAsync(CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Сбор информации об установленных программах
                var programsInfo = await Task.Run(() => CollectInstalledProgramsInfo(cancellationToken), cancellationToken);

                // A null from the helper means it saw cancellation and stopped. That case falls
                // into the else branch, whose token check then throws, so the catch returns null
                // rather than the placeholder.
                if (!string.IsNullOrEmpty(programsInfo))
                {
                    // The logged figure is the string's character count, not a byte size.
                    Talritra.Logger.Log($@"Информация об установленных программах собрана: ~{programsInfo.Length} символов");

                    cancellationToken.ThrowIfCancellationRequested();

                    return LogCollectionResult.FromContent(programsInfo, FileName);
                }
                else
                {
                    Talritra.Logger.Log("Информация об установленных программах пуста или не собрана");

                    cancellationToken.ThrowIfCancellationRequested();

                    return LogCollectionResult.FromContent("=== Установленные программы ===\nИнформация отсутствует или недоступна.\n", FileName);
                }
            }
            catch (OperationCanceledException)
            {
                // Отмена не считается ошибкой
                return null;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при сборе информации об установленных программах: " + ex.Message);
                // The error text keeps the same header style, so a report file is still produced
                // and it records why collection failed.
                return LogCollectionResult.FromContent($"=== Установленные программы ===\nОшибка при сборе информации: {ex.Message}\n", FileName);
            }
        }

        // Сбор информации об установленных программах Windows (из реестра)
        private string CollectInstalledProgramsInfo(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The header and timestamp are written before any registry access, so even a scan that
            // finds nothing or fails produces a non-empty string.
            var sb = new StringBuilder();
            sb.AppendLine("=== Установленные программы Windows ===");
            sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            // Список для хранения информации о программах: (Имя, Версия, Дата установки)
            List<(string DisplayName, string DisplayVersion, string InstallDate)> programs = new List<(string, string, string)>();

            // Пути в реестре для установленных программ (32-bit и 64-bit)
            // Для каждого пути указываем корень ("HKLM" или "HKCU") и подпуть
            var registryLocationsWithRoots = new List<(string Hive, string SubKeyPath)>
    {
        ("HKLM", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"), // 64-bit или общие для системы
        ("HKLM", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"), // 32-bit на 64-bit ОС
        ("HKCU", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall")  // Пользовательские
    };

            // Locations are read in list order, each on its own. An error in one is logged and the
            // loop moves on, so the table may hold entries from only some locations. A program
            // registered under more than one location is added once per location, and duplicates
            // are not removed.
            foreach (var location in registryLocationsWithRoots)
            {
                string hive = location.Hive;
                string subKeyPath = location.SubKeyPath;

                cancellationToken.ThrowIfCancellationRequested();

                // Any hive label other than "HKLM" is read from the current user's hive.
                try
                {
                    // Используем соответствующий объект RegistryKey
                    using (RegistryKey baseKey = hive == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser)
                    {
                        using (RegistryKey uninstallKey = baseKey.OpenSubKey(subKeyPath))
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // OpenSubKey returns null for a key that does not exist, so an absent
                            // location adds nothing.
                            if (uninstallKey != null)
                            {
                                // Получаем имена подразделов (обычно это GUID'ы)
                                string[] subKeyNames = uninstallKey.GetSubKeyNames();

                                foreach (string subKeyName in subKeyNames)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();

                                    // Each entry is opened inside its own try, so one unreadable
                                    // program key is logged and skipped without losing the rest of
                                    // the location.
                                    try
                                    {
                                        using (RegistryKey programKey = uninstallKey.OpenSubKey(subKeyName))
                                        {
                                            cancellationToken.ThrowIfCancellationRequested();

                                            if (programKey != null)
                                            {
                                                // Получаем значения, если они существуют
                                                string displayName = programKey.GetValue("DisplayName")?.ToString();

                                                // Фильтруем записи без имени (часто это служебные записи или обновления)
                                                if (!string.IsNullOrEmpty(displayName))
                                                {
                                                    // Values are converted with ToString, so non-string
                                                    // registry values are accepted as text. A missing
                                                    // version becomes "N/A".
                                                    string displayVersion = programKey.GetValue("DisplayVersion")?.ToString() ?? "N/A";
                                                    string installDateRaw = programKey.GetValue("InstallDate")?.ToString();
                                                    string formattedInstallDate = "N/A";

                                                    // An install date such as "20230115" parses to
                                                    // "2023-01-15". Any other non-empty text is kept as
                                                    // it is, and a missing or empty value stays "N/A".
                                                    if (!string.IsNullOrEmpty(installDateRaw))
                                                    {
                                                        // Пытаемся парсить дату в формате YYYYMMDD
                                                        if (DateTime.TryParseExact(installDateRaw, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime date))
                                                        {
                                                            formattedInstallDate = date.ToString("yyyy-MM-dd");
                                                        }
                                                        else
                                                        {
                                                            // Если формат не YYYYMMDD, оставляем как есть
                                                            formattedInstallDate = installDateRaw;
                                                        }
                                                    }

                                                    programs.Add((displayName, displayVersion, formattedInstallDate));
                                                }
                                            }
                                        }
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Отмена не считается ошибкой
                                        return null;
                                    }
                                    catch (Exception exSub)
                                    {
                                        Talritra.Logger.Log($@"Ошибка при чтении подключа {subKeyName} в {hive}\{subKeyPath}: {exSub.Message}");
                                        // Продолжаем со следующим подразделом
                                    }
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Отмена не считается ошибкой
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    // This handler catches denials raised while opening or listing the location
                    // key itself. Errors on single entries are already caught by the inner
                    // handler, which continues with the next entry.
                    Talritra.Logger.Log($@"Доступ запрещен к разделу реестра: {hive}\{subKeyPath}");
                    // Прерываем сбор данных для этого раздела
                }
                catch (Exception ex)
                {
                    Talritra.Logger.Log($@"Ошибка при доступе к разделу реестра {hive}\{subKeyPath}: {ex.Message}");
                    // Прерываем сбор данных для этого раздела
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // With no entries, a single notice line follows the header instead of a table.
            // Otherwise rows are ordered by DisplayName using the default culture-sensitive string
            // comparison.
            if (programs.Any())
            {
                // Сортируем программы по имени для удобства чтения
                var sortedPrograms = programs.OrderBy(p => p.DisplayName).ToList();

                // Определяем максимальную ширину столбцов для выравнивания
                string nameHeader = "Имя программы";
                string versionHeader = "Версия";
                string dateHeader = "Дата установки";

                // The name column is as wide as the longest name, capped at 60, but never narrower
                // than its header. With the 13-character header and an 80-character longest name,
                // the width is 60. Longer names are still printed whole, so they push that row's
                // version and date to the right.
                int maxNameLength = Math.Max(nameHeader.Length, Math.Min(60, sortedPrograms.Max(p => p.DisplayName?.Length ?? 0)));
                int maxVersionLength = Math.Max(versionHeader.Length, sortedPrograms.Max(p => p.DisplayVersion?.Length ?? 0));
                // The date column is last and is never padded; this width only sets the number of
                // dashes in the separator line.
                int maxDateLength = Math.Max(dateHeader.Length, sortedPrograms.Max(p => p.InstallDate?.Length ?? 0));

                sb.AppendLine(nameHeader.PadRight(maxNameLength) + " | " + versionHeader.PadRight(maxVersionLength) + " | " + dateHeader);
                // Each dash segment matches its column width, and "-+-" lines up under the " | "
                // joins of the header and rows.
                sb.AppendLine(new string('-', maxNameLength) + "-+-" + new string('-', maxVersionLength) + "-+-" + new string('-', maxDateLength));

                foreach (var program in sortedPrograms)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string name = program.DisplayName ?? "N/A";
                    string version = program.DisplayVersion ?? "N/A";
                    string date = program.InstallDate ?? "N/A";

                    sb.AppendLine(name.PadRight(maxNameLength) + " | " + version.PadRight(maxVersionLength) + " | " + date);
                }

                sb.AppendLine();
                // The count covers every printed row, including programs listed once per location.
                sb.AppendLine($@"Всего программ: {sortedPrograms.Count}");

                cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                sb.AppendLine("Общее: Записи об установленных программах не найдены или недоступны.");
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Callers receive either this full text or null on cancellation; errors while reading
            // keys never end the method early.
            return sb.ToString();
        }
    }
}
