/*
 * Builds a text inventory of Windows system binaries: the dxdiag version and bitness, a DirectX
 * level guessed from which Direct3D DLLs exist, then a table of up to 500 matching files from
 * System32 and, on 64-bit Windows, up to 500 from SysWOW64. Each table row has the name, a bitness
 * label taken from the folder, the file version and an MD5 hash. CollectAsync runs
 * CollectSystemFilesInfo on a thread-pool thread and maps cancellation to null, while per-file
 * failures are logged and the file is skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    // Сборщик информации о файлах System32 и SysWOW64
    public class SystemFilesLogCollector : ILogCollector
    {
        public string FileName => "SystemFilesInfo.txt";
        public string Description => "Информация о файлах System32 и SysWOW64";

        /// <summary>
        /// Returns null when cancelled; otherwise the table text, a placeholder when empty, or the
        /// error message.
        /// </summary>
        public async Task<LogCollectionResult?> CollectAsync(CancellationToken cancellationToken)
        {
            try
            {
                var result = await Task.Run(() => CollectSystemFilesInfo(cancellationToken));

                if (!string.IsNullOrEmpty(result))
                {
                    Talritra.Logger.Log($"Информация о системных файлах собрана: ~{result.Length} символов");
                    // The log line runs before this check, so a cancelled run still writes its log
                    // line before the catch returns null.
                    cancellationToken.ThrowIfCancellationRequested();
                    return LogCollectionResult.FromContent(result, FileName);
                }
                else
                {
                    Talritra.Logger.Log("Информация о системных файлах пуста или не собрана");
                    cancellationToken.ThrowIfCancellationRequested();
                    return LogCollectionResult.FromContent("=== Файлы System32/SysWOW64 ===\nИнформация отсутствует или недоступна.\n", FileName);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при сборе информации о системных файлах: " + ex.Message);
                return LogCollectionResult.FromContent("=== Файлы System32/SysWOW64 ===\nОшибка при сборе информации: " + ex.Message + "\n", FileName);
            }
        }

        /// <summary>
        /// Returns the full report text, or null if cancelled while the files are scanned. Rows
        /// from both folders are gathered into one list, sorted by name, and written after all
        /// hashing is done.
        /// </summary>
        private string CollectSystemFilesInfo(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sb = new StringBuilder();
            sb.AppendLine("=== Информация о файлах System32 и SysWOW64 ===");
            sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Получаем информацию о DxDiag сначала
                var dxDiagInfo = GetDxDiagInfo(cancellationToken);
                var dxDiagVersion = dxDiagInfo.Version;
                var dxDiagIs64Bit = dxDiagInfo.IsX64;
                // A dxdiag without a file version gives null, printed as N/A; the bitness comes
                // from the path rule in Is64BitExecutable.
                sb.AppendLine($"DxDiag Version: {dxDiagVersion ?? "N/A"} {(dxDiagIs64Bit ? "64Bit" : "32Bit")}");
                
                // Получаем версию DirectX
                var directXVersion = GetDirectXVersion(cancellationToken);
                // The most recent Direct3D DLL found decides the label; see GetDirectXVersion.
                sb.AppendLine($"DirectX Version: {directXVersion}");
                sb.AppendLine();

                string system32Path = Environment.SystemDirectory;
                // SysWOW64 is looked up under the Windows folder rather than taken from
                // SystemDirectory.
                string sysWow64Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SysWOW64");

                // Таблица файлов System32 и SysWOW64
                sb.AppendLine("Файлы System32 и SysWOW64:");
                
                var fileHeader = "File name";
                var bitHeader = "Bit";
                var versionHeader = "Version";
                var md5Header = "MD5";
                
                // GetDxDiagInfo and GetDirectXVersion catch a cancellation themselves, so this
                // check is what ends a cancelled run through the catch at the bottom.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Задаём ширину колонок
                int fileWidth = 70;
                // The Bit column is three characters wide, enough for "x64" and "x86"; the MD5
                // width of 32 matches a hex-encoded 16-byte hash.
                int bitWidth = bitHeader.Length;
                int versionWidth = 50;
                int md5Width = 32;
                
                sb.AppendLine($"{fileHeader.PadRight(fileWidth)} | {bitHeader.PadRight(bitWidth)} | {versionHeader.PadRight(versionWidth)} | {md5Header}");
                sb.AppendLine($"{new string('-', fileWidth)}-+-{new string('-', bitWidth)}-+-{new string('-', versionWidth)}-+-{new string('-', md5Width)}");

                cancellationToken.ThrowIfCancellationRequested();

                var allFiles = new List<(string FileName, string Bit, string Version, string MD5)>();

                // Собираем файлы из System32
                if (Directory.Exists(system32Path))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Take(500) applies after the extension filter but before the zero-length skip
                    // below, so one folder can contribute fewer than 500 rows but never more.
                    var system32Files = Directory.GetFiles(system32Path, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(f => TargetExtensions.Contains(Path.GetExtension(f)?.ToLowerInvariant() ?? ""))
                        .Take(500);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Файлы System32 помечаются как x64
                    foreach (var filePath in system32Files)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            
                            var fileInfo = new FileInfo(filePath);
                            // Empty files are skipped and not counted in the total.
                            if (fileInfo.Length == 0)
                                continue;

                            var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                            var version = !string.IsNullOrEmpty(versionInfo.FileVersion) 
                                ? versionInfo.FileVersion 
                                : "N/A";

                            // A version longer than 50 characters keeps its first 47 and gets
                            // "...", exactly filling the column.
                            if (version.Length > versionWidth)
                                version = version.Substring(0, versionWidth - 3) + "...";

                            var md5 = CalculateMD5(filePath);

                            allFiles.Add((Path.GetFileName(filePath), "x64", version, md5));
                            
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            // Returning here discards the whole report; the catch below only
                            // handles per-file failures, which it logs before moving to the next
                            // file.
                            return null;
                        }
                        catch (Exception ex)
                        {
                            Talritra.Logger.Log($"Ошибка обработки файла {filePath}: {ex.Message}");
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Собираем файлы из SysWOW64 (только на 64-битной системе)
                if (Environment.Is64BitOperatingSystem && Directory.Exists(sysWow64Path))
                {
                    var sysWow64Files = Directory.GetFiles(sysWow64Path, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(f => TargetExtensions.Contains(Path.GetExtension(f)?.ToLowerInvariant() ?? ""))
                        .Take(500);

                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var filePath in sysWow64Files)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            
                            var fileInfo = new FileInfo(filePath);
                            if (fileInfo.Length == 0)
                                continue;

                            var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                            var version = !string.IsNullOrEmpty(versionInfo.FileVersion) 
                                ? versionInfo.FileVersion 
                                : "N/A";

                            if (version.Length > versionWidth)
                                version = version.Substring(0, versionWidth - 3) + "...";

                            var md5 = CalculateMD5(filePath);

                            allFiles.Add((Path.GetFileName(filePath), "x86", version, md5));
                            
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            return null;
                        }
                        catch (Exception ex)
                        {
                            Talritra.Logger.Log($"Ошибка обработки файла {filePath}: {ex.Message}");
                        }
                    }
                }

                // Сортируем по имени файла для удобства
                allFiles.Sort((x, y) => string.Compare(x.FileName, y.FileName, StringComparison.OrdinalIgnoreCase));
                
                // The sort above is ordinal and ignores case, so a name present in both folders
                // gives adjacent x64 and x86 rows; List.Sort is not stable, so the order of such a
                // pair may vary.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Выводим данные
                foreach (var file in allFiles)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // A name longer than 70 characters is cut to 67 and gets "...".
                    var fileName = file.FileName.Length > fileWidth 
                        ? file.FileName.Substring(0, fileWidth - 3) + "..." 
                        : file.FileName;
                    
                    sb.AppendLine($"{fileName.PadRight(fileWidth)} | {file.Bit.PadRight(bitWidth)} | {file.Version.PadRight(versionWidth)} | {file.MD5}");
                }

                sb.AppendLine();
                // Counts only the rows written, not files skipped as empty or failed.
                sb.AppendLine($"Всего файлов: {allFiles.Count}");
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                sb.AppendLine($"Ошибка при сборе информации: {ex.Message}");
                Talritra.Logger.Log($"Ошибка в CollectSystemFilesInfo: {ex}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads the version of dxdiag.exe in the system directory and classifies it by path.
        /// Returns ("N/A", false) when the file is missing or reading fails, including on
        /// cancellation, which is caught here.
        /// </summary>
        private (string? Version, bool IsX64) GetDxDiagInfo(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var dxDiagPath = Path.Combine(Environment.SystemDirectory, "dxdiag.exe");
                
                cancellationToken.ThrowIfCancellationRequested();
                
                if (File.Exists(dxDiagPath))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var versionInfo = FileVersionInfo.GetVersionInfo(dxDiagPath);
                    
                    // Определяем разрядность dxdiag по пути
                    // dxdiag в System32 могут быть 64-битными или 32-битными
                    bool is64Bit = Is64BitExecutable(dxDiagPath);
                    
                    return (versionInfo.FileVersion, is64Bit);
                }
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log($"Ошибка получения информации о DxDiag: {ex.Message}");
            }

            return ("N/A", false);
        }

        /// <summary>
        /// Classifies by path text only: a path containing "SysWOW64" gives false, and any other
        /// path gives true on 64-bit Windows and false on 32-bit Windows. The file itself is never
        /// opened.
        /// </summary>
        private bool Is64BitExecutable(string filePath)
        {
            try
            {
                // Простой способ определить битность - проверить, находится ли файл в SysWOW64
                if (filePath.IndexOf("SysWOW64", StringComparison.OrdinalIgnoreCase) >= 0)
                    return false;
                
                // Если не SysWOW64, то это может быть 64-битный файл (если система 64-битная)
                return Environment.Is64BitOperatingSystem && 
                       filePath.IndexOf("SysWOW64", StringComparison.OrdinalIgnoreCase) < 0;
            }
            catch
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        /// <summary>
        /// Checks d3d12, d3d11, d3d10 and d3d9 in the system directory in that order and returns
        /// the first one found. Returns "Unknown" when none exists or a check fails.
        /// </summary>
        private string GetDirectXVersion(CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Проверяем наличие различных версий DirectX DLL для определения максимальной версии
                string system32Path = Environment.SystemDirectory;
                
                // DirectX 12
                if (File.Exists(Path.Combine(system32Path, "d3d12.dll")))
                    return "DirectX 12";
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // DirectX 11
                if (File.Exists(Path.Combine(system32Path, "d3d11.dll")))
                    return "DirectX 11";
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // DirectX 10
                if (File.Exists(Path.Combine(system32Path, "d3d10.dll")))
                    return "DirectX 10";
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // DirectX 9
                if (File.Exists(Path.Combine(system32Path, "d3d9.dll")))
                    return "DirectX 9";
                
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log($"Ошибка определения версии DirectX: {ex.Message}");
            }

            return "Unknown";
        }

        /// <summary>
        /// Hashes the whole file as a stream; the 16-byte digest becomes "AB-CD-…", and removing
        /// the dashes and lowering the case leaves 32 hex characters.
        /// </summary>
        private string CalculateMD5(string filePath)
        {
            try
            {
                using var md5 = MD5.Create();
                using var stream = File.OpenRead(filePath);
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log($"Ошибка вычисления MD5 для {filePath}: {ex.Message}");
                // Unreadable files still get a row, with "N/A" in the MD5 column.
                return "N/A";
            }
        }

        // HashSet для быстрой проверки расширений файлов
        private static readonly HashSet<string> TargetExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".dll", ".exe", ".sys", ".ocx", ".tlb", ".drv"
        };
    }
}
