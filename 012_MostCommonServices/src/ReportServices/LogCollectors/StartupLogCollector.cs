/*
 * Lists the programs registered to start with Windows under the Run and RunOnce keys of the
 * current-user and local-machine hives, formatted as a text table. CollectAsync runs
 * CollectStartupInfo on a thread-pool thread and wraps its text, a placeholder, or an error
 * message into a result, or returns null when cancelled. CollectStartupInfo gathers all entries
 * first and writes the table only after every key has been read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    // Сборщик информации об автозапуске Windows
    public class StartupLogCollector : ILogCollector
    {
        public string FileName => "StartupLog.txt";
        public string Description => "Приложения в автозапуске Windows";

        public async Task<LogCollectionResult?> CollectAsync(CancellationToken cancellationToken)
        {
            // This check sits outside the try, so a token already cancelled on entry ends the
            // returned task as cancelled instead of producing null like later cancellations.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var result = await Task.Run(() => CollectStartupInfo(cancellationToken));

                if (!string.IsNullOrEmpty(result))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Talritra.Logger.Log($"Информация об автозапуске собрана: ~{result.Length} символов");
                    return LogCollectionResult.FromContent(result, FileName);
                }
                else
                {
                    // A null result from a cancelled collection comes here; this check throws and
                    // the catch returns null, so only an uncancelled empty result gets the
                    // placeholder.
                    cancellationToken.ThrowIfCancellationRequested();
                    Talritra.Logger.Log("Информация об автозапуске пуста или не собрана");
                    return LogCollectionResult.FromContent("=== Автозапуск ===\nИнформация отсутствует или недоступна.\n", FileName);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при сборе информации об автозапуске: " + ex.Message);
                return LogCollectionResult.FromContent("=== Автозапуск ===\nОшибка при сборе информации: " + ex.Message + "\n", FileName);
            }
        }

        /// <summary>
        /// Reads the four keys in order and returns the header, any per-key error notes, then
        /// either the table or a "not found" line. Returns null when cancelled mid-read.
        /// </summary>
        private string CollectStartupInfo(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sb = new StringBuilder();
            sb.AppendLine("=== Приложения в автозапуске Windows ===");
            sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            // Расположения автозапуска
            var startupLocations = new System.Collections.Generic.Dictionary<string, string>
            {
                { @"HKCU\Run", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run" },
                { @"HKCU\RunOnce", @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce" },
                { @"HKLM\Run", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run" },
                { @"HKLM\RunOnce", @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce" }
            };

            // Собираем все записи автозапуска
            var allEntries = new System.Collections.Generic.List<(string Location, string Name, string Path)>();
            // Becomes true only when some key opened and had at least one value.
            bool foundAnyEntries = false;

            cancellationToken.ThrowIfCancellationRequested();
            
            foreach (var location in startupLocations)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // The hive is chosen from the label's prefix; the same subkey path is opened
                    // under both hives.
                    using var key = location.Key.StartsWith("HKCU") 
                        ? Registry.CurrentUser 
                        : Registry.LocalMachine;
                    
                    // Opened read-only; null means the key is absent.
                    using var runKey = key.OpenSubKey(location.Value, false);
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Absent keys, and keys with no values below, are skipped without writing any
                    // section for them.
                    if (runKey == null)
                        continue;

                    var valueNames = runKey.GetValueNames();
                    if (valueNames.Length == 0)
                        continue;

                    foundAnyEntries = true;

                    cancellationToken.ThrowIfCancellationRequested();
                    
                    foreach (var valueName in valueNames)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        var value = runKey.GetValue(valueName)?.ToString() ?? "N/A";
                        allEntries.Add((location.Key, valueName, value));
                    }
                    
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during a key read discards everything gathered so far.
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    // Error notes are written while looping, so they appear above the table, which
                    // is only built after the loop.
                    sb.AppendLine($"--- {location.Key} ---");
                    sb.AppendLine("  Доступ запрещен (недостаточно прав для чтения).");
                    sb.AppendLine();
                }
                catch (Exception ex)
                {
                    sb.AppendLine($"--- {location.Key} ---");
                    sb.AppendLine($"  Ошибка при чтении: {ex.Message}");
                    sb.AppendLine();
                }
            }

            if (foundAnyEntries && allEntries.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                // Вычисляем ширину колонок
                var locationHeader = "Расположение";
                var nameHeader = "Имя процесса";
                var pathHeader = "Путь к файлу";
                
                // Each column is as wide as its longest cell or its header; all four location
                // labels fit within the 12-character header.
                int locationWidth = Math.Max(locationHeader.Length, allEntries.Max(e => e.Location.Length));
                int nameWidth = Math.Max(nameHeader.Length, allEntries.Max(e => e.Name.Length));
                // The 12-character header is shorter than 500, so this is always 500, and so is
                // the divider width below.
                int pathMaxWidth = Math.Max(pathHeader.Length, 500); // Ограничиваем максимум

                cancellationToken.ThrowIfCancellationRequested();

                // Заголовок
                sb.AppendLine($"{locationHeader.PadRight(locationWidth)} | {nameHeader.PadRight(nameWidth)} | {pathHeader}");
                sb.AppendLine($"{new string('-', locationWidth)}-+-{new string('-', nameWidth)}-+-{new string('-', pathMaxWidth > 500 ? 500 : pathMaxWidth)}");

                cancellationToken.ThrowIfCancellationRequested();

                // Данные
                foreach (var entry in allEntries)
                {
                    var location = entry.Location;
                    var name = entry.Name;
                    // A path longer than 500 characters is cut to 497 and gets "...", giving
                    // exactly 500.
                    var path = entry.Path.Length > pathMaxWidth 
                        ? entry.Path.Substring(0, pathMaxWidth - 3) + "..." 
                        : entry.Path;
                    
                    sb.AppendLine($"{location.PadRight(locationWidth)} | {name.PadRight(nameWidth)} | {path}");
                }
            }
            else
            {
                // Printed when no key produced entries, whether the keys were absent, empty, or
                // unreadable.
                sb.AppendLine("Общее: Записи в автозапуске не найдены или недоступны.");
            }

            return sb.ToString();
        }
    }
}
