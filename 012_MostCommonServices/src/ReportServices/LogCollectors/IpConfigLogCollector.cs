/*
 * Runs ipconfig /all as a hidden child process and returns its output, decoded as code page 866,
 * as a report file. CollectAsync runs CollectIpConfigInfo on a thread-pool task and wraps the text
 * in a LogCollectionResult named by FileName, with placeholder or error text for empty or failed
 * collection. The helper captures standard output and standard error and appends both under a
 * timestamped header. Launch or read failures become a line in the text instead of an exception.
 * Cancellation is checked only between steps and leads to a null result.
 */
using Talritra;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Process = System.Diagnostics.Process;

namespace Most.Common.Services.ReportServices.LogCollectors
{
    /// <summary>
    /// Сборщик информации о сетевой конфигурации (ipconfig /all)
    /// </summary>
    public class IpConfigLogCollector : ILogCollector
    {
        public string FileName => "IpConfig.txt";
        public string Description => "Сетевая конфигурация (ipconfig /all)";

        /// <summary>
        /// Cancellation yields null. Any other exception yields a result whose text carries the
        /// message. When the helper returns null on cancellation, control lands in the empty
        /// branch, where the token check throws and the catch returns null.
        /// </summary>
        public async Task<LogCollectionResult> CollectAsync(CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Сбор информации о сети
                var ipConfigInfo = await Task.Run(() => CollectIpConfigInfo(cancellationToken));

                if (!string.IsNullOrEmpty(ipConfigInfo))
                {
                    Talritra.Logger.Log($@"Информация о сетевой конфигурации собрана: ~{ipConfigInfo.Length} символов");

                    cancellationToken.ThrowIfCancellationRequested();

                    return LogCollectionResult.FromContent(ipConfigInfo, FileName);
                }
                else
                {
                    Talritra.Logger.Log("Информация о сетевой конфигурации пуста или не собрана");

                    cancellationToken.ThrowIfCancellationRequested();

                    return LogCollectionResult.FromContent("=== Сетевая конфигурация ===\nИнформация отсутствует или недоступна.\n", FileName);
                }
            }
            catch (OperationCanceledException)
            {
                // Отмена не считается ошибкой
                return null;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Ошибка при сборе информации о сетевой конфигурации: " + ex.Message);
                return LogCollectionResult.FromContent($"=== Сетевая конфигурация ===\nОшибка при сборе информации: {ex.Message}\n", FileName);
            }
        }

        // Сбор информации о сетевой конфигурации через ipconfig /all
        private string CollectIpConfigInfo(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The header comes first, so the helper's text is never empty; it can only be null
            // after cancellation.
            var sb = new StringBuilder();
            sb.AppendLine("=== Сетевая конфигурация Windows (ipconfig /all) ===");
            sb.AppendLine($"Собрано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Используем ProcessStartInfo для запуска команды и чтения вывода
                using (Process process = new Process())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Code page 866 is not built in.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    // Shell execution must be off for output redirection to work. Only standard
                    // output is decoded as code page 866; standard error uses the default
                    // encoding.
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = "ipconfig",
                        Arguments = "/all", // Получить всю информацию
                        UseShellExecute = false, // Важно для чтения вывода
                        CreateNoWindow = true,   // Не показывать окно командной строки
                        RedirectStandardOutput = true, // Перенаправить стандартный вывод
                        RedirectStandardError = true,  // Перенаправить стандартный поток ошибок
                        StandardOutputEncoding = Encoding.GetEncoding(866), // Попробовать 866 для русской Windows
                    };

                    cancellationToken.ThrowIfCancellationRequested();

                    process.Start();

                    cancellationToken.ThrowIfCancellationRequested();

                    // Читаем вывод асинхронно, чтобы не блокировать основной поток
                    Task<string> readOutputTask = process.StandardOutput.ReadToEndAsync();
                    // Both streams begin draining before the wait, so a child that writes a lot
                    // cannot stall on a full pipe while this thread waits for it to exit.
                    Task<string> readErrorTask = process.StandardError.ReadToEndAsync();

                    // The wait below returns after at most 30 seconds and does not observe the
                    // token. Cancellation is noticed only once the wait ends.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Ждем завершения процесса
                    process.WaitForExit(30000); // Ждать максимум 30 секунд

                    // The Result calls below block until each stream reaches its end, that is,
                    // until the process closes its output.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Дожидаемся завершения чтения
                    string output = readOutputTask.Result;
                    string error = readErrorTask.Result;

                    // Empty output gets an explicit note, so the file never shows only a header.
                    if (!string.IsNullOrEmpty(output))
                    {
                        sb.AppendLine(output);
                    }
                    else
                    {
                        sb.AppendLine("Команда ipconfig не вернула вывод.");
                    }

                    // Any standard error text is appended after the output under its own label.
                    if (!string.IsNullOrEmpty(error))
                    {
                        sb.AppendLine("Ошибки:");
                        sb.AppendLine(error);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Отмена не считается ошибкой
                return null;
            }
            catch (Exception ex)
            {
                // Failures such as ipconfig not being found are written into the report text, and
                // the full exception goes to the log. The method then still returns the text built
                // so far.
                sb.AppendLine("Ошибка при выполнении команды ipconfig: " + ex.Message);
                Talritra.Logger.Log($@"Ошибка в CollectIpConfigInfo: {ex}");
            }

            return sb.ToString();
        }
    }
}
