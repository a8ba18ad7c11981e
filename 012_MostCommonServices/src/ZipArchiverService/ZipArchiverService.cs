using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;

namespace Most.Common.Services.ZipArchiverService
{
    public class ZipArchiverService : IZipArchiverService
    {
        public async Task<bool> CreateZipArchiveAsync(
            Dictionary<string, string> files,
            Dictionary<string, string> inMemoryContent,
            string outputPath,
            string password,
            Ionic.Zlib.CompressionLevel compressionLevel = Ionic.Zlib.CompressionLevel.BestCompression,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Both sources empty or null returns false without touching outputPath.
            if ((files == null || files.Count == 0) && (inMemoryContent == null || inMemoryContent.Count == 0))
            {
                Talritra.Logger.Log("Нет данных для архивации");
                return false;
            }

            try
            {
                // A bare file name has no directory part, so creation is skipped and the current
                // directory is used.
                string outputDir = Path.GetDirectoryName(outputPath);
                if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Any existing archive is removed first, so a later failure leaves no file and the
                // final File.Exists check cannot report a stale archive as success.
                if (File.Exists(outputPath))
                {
                    File.Delete(outputPath);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // DotNetZip encodes entry names with code page 437, which is not built in.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                using (ZipFile zip = new ZipFile())
                {
                    zip.CompressionLevel = compressionLevel;

                    // An empty or null password produces an unencrypted archive. The encryption
                    // setting must be assigned before entries are added so it applies to them.
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        zip.Password = password;
                        Talritra.Logger.Log("Шифрование архива включено (WinZipAes256).");
                    }
                    else
                    {
                        Talritra.Logger.Log("Архив создается БЕЗ пароля.");
                    }

                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Missing or unreadable files are logged and skipped without failing
                            // the whole archive, so the result can hold fewer entries than
                            // requested.
                            if (File.Exists(file.Key))
                            {
                                try
                                {
                                    // The empty directory path keeps the source folder structure
                                    // out of the archive. The entry is then renamed to the
                                    // caller's chosen name.
                                    ZipEntry entry = zip.AddFile(file.Key, "");
                                    entry.FileName = file.Value;
                                    Talritra.Logger.Log("Файл добавлен в архив: " + file.Value + " (из " + file.Key + ")");
                                }
                                catch (Exception fileEx)
                                {
                                    Talritra.Logger.Log("Ошибка при добавлении файла " + file.Key + " в архив: " + fileEx.Message);
                                }
                            }
                            else
                            {
                                Talritra.Logger.Log("Файл не найден и не будет добавлен в архив: " + file.Key);
                            }
                        }
                    }

                    if (inMemoryContent != null)
                    {
                        foreach (var content in inMemoryContent)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            try
                            {
                                // Text is stored as UTF-8 without a BOM. A duplicate entry name
                                // makes AddEntry throw, and that item is logged and skipped.
                                byte[] contentBytes = Encoding.UTF8.GetBytes(content.Value);
                                zip.AddEntry(content.Key, contentBytes);
                                Talritra.Logger.Log($"Содержимое добавлено в архив из памяти: {content.Key} ({contentBytes.Length} bytes)");
                            }
                            catch (Exception memEx)
                            {
                                Talritra.Logger.Log("Ошибка при добавлении содержимого из памяти '" + content.Key + "' в архив: " + memEx.Message);
                            }
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    // Saving, the slow step, runs off the calling thread. The token only stops the
                    // task from starting; it does not interrupt a save that is already running.
                    await Task.Run(() => zip.Save(outputPath), cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    Talritra.Logger.Log("Архив успешно создан: " + outputPath);
                }

                // Success is judged by the file being present after save.
                return File.Exists(outputPath);
            }
            catch (OperationCanceledException)
            {
                Talritra.Logger.Log("Создание архива отменено пользователем.");

                try
                {
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                        Talritra.Logger.Log("Частично созданный архив удален из-за отмены операции.");
                    }
                }
                catch (Exception deleteEx)
                {
                    Talritra.Logger.Log("Ошибка при удалении частично созданного архива: " + deleteEx.Message);
                }

                // Cancellation is rethrown to the caller rather than reported as false, after the
                // partial file is removed.
                throw;
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log("Критическая ошибка при создании архива: " + ex.Message);

                try
                {
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                    }
                }
                catch
                {
                }

                // Other errors are swallowed into false. Cleanup failures here are ignored.
                return false;
            }
        }
    }
}
