/*
 * A transaction that copies one file from From to Path on a worker task in 64 KB chunks. It
 * reports cumulative progress and checks for cancellation after each read. Any failure, including
 * a missing source or a cancellation, is logged and rethrown wrapped in CannotCopyFile.
 */
using Talritra;
using System;
using System.IO;

namespace Most.Engine.Model
{
    /// <summary>
    /// Описывает транзакцию копирования
    /// </summary>
    public class Copy : Transaction
    {
        public const int BufferSize = 65536;

        #region Properties

        /// <summary>
        /// Путь к исходному файлу
        /// </summary>
        public string From { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Выполняет транзакцию
        /// </summary>
        /// <returns>Задача выполнения транзакции</returns>
        public override System.Threading.Tasks.Task Execute()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var message = $"Copy {IdMessage}'{From}' to '{Path}'";
                    if (File.Exists(From))
                    {
                        Logger.Log(message);
                        Talritra.Storage.File.CreateDirectory(Path);
                        // File.Create truncates an existing target before the copy starts.
                        using (var inputStream = System.IO.File.OpenRead(From))
                        using (var outputStream = System.IO.File.Create(Path))
                        {
                            byte[] buffer = new byte[BufferSize];
                            long totalRead = 0;
                            int bytesRead;
                            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Cancellation is checked after a read and before its write, so a
                                // cancelled copy leaves a partial target file. The
                                // OperationCanceledException is wrapped like any other failure.
                                CancellationToken.ThrowIfCancellationRequested();
                                outputStream.Write(buffer, 0, bytesRead);
                                totalRead += bytesRead;
                                // Progress is cumulative: after three full reads totalRead is
                                // 196,608 against Size. The middle argument is always 0 here.
                                OnProgressChanged(totalRead, 0, Size);
                            }
                        }
                    }
                    else
                        throw new FileNotFoundException(message, Path);
                }
                catch (Exception ex)
                {
                    ex = new CannotCopyFile(From, Path, ex);
                    Logger.Log(ex);
                    throw ex;
                }
            });
        }

        #endregion
    }
}
