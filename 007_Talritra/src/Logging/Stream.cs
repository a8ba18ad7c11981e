/*
 * Reference-counted access to one shared log file: Create opens the writer when the first handle
 * appears, and Dispose closes it when the last is released. All state is static and guarded by one
 * lock, so handles are only tokens and every write goes through the same StreamWriter. Trim and
 * Pack close the writer for a moment to delete an oversized file or to zip it, then reopen it if
 * handles remain.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace Talritra.Logging
{
    public struct Stream : IDisposable
    {
        private static readonly object locker = new object();

        public const long DefaultMaximumLength = 102400; // bytes, 100kb

        /// <summary>
        /// Setting Path does not reopen the writer; the new path is used the next time Open runs.
        /// </summary>
        public static string Path { get; set; } = null;

        private static StreamWriter stream = null;
        private static long counter = 0;

        public static Stream Create()
        {
            lock (locker)
            {
                // Only the change from 0 to 1 opens the file; later handles share the writer.
                if (counter++ == 0)
                    Open();
            }
            return new Stream();
        }

        public void Dispose()
        {
            lock (locker)
            {
                // Disposing a default-constructed Stream also decrements the counter, so each
                // handle should come from Create and be disposed exactly once to keep the count
                // balanced.
                if (--counter == 0)
                    Close();
            }
        }

        public static void Trim(long length = DefaultMaximumLength)
        {
            if (!string.IsNullOrEmpty(Path))
            {
                lock (locker)
                {
                    // The writer has to be closed before the file can be deleted; exception
                    // metrics are reset here too.
                    Close();
                    try
                    {
                        Exception.Clear();

                        var information = new FileInfo(Path);

                        // The file is deleted outright, not shortened. With the default limit, a
                        // 150000-byte log starts empty after reopening.
                        if (information.Exists && information.Length > length)
                            information.Delete();
                    }
                    catch (System.Exception exception)
                    {
                        Console.WriteLine(exception);
                    }
                    // Open recreates the writer only while handles are counted, so with none
                    // outstanding the file stays closed.
                    Open();
                }
            }
        }

        /// <summary>
        /// Writes out what the open writer still holds; nothing happens when no handle is live.
        /// </summary>
        public static void Flush()
        {
            lock (locker)
            {
                stream?.Flush();
            }
        }

        public static Metrics Pack(string packagePath)
        {
            lock (locker)
            {
                // Metrics are captured before packing; unlike in Trim, they are not reset here.
                var metrics = Exception.Metrics;

                // The writer is closed so the whole log is flushed and the file can be read.
                Close();

                try
                {
                    if (!string.IsNullOrEmpty(Path))
                    {
                        // Any existing archive is removed first, because ZipArchiveMode.Create
                        // will not open an existing file.
                        Storage.File.Remove(packagePath);

                        using (var archive = ZipFile.Open(packagePath, ZipArchiveMode.Create))
                            archive.CreateEntryFromFile(Path, System.IO.Path.GetFileName(Path));
                    }
                }
                catch (System.Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                }
                // Reopened even after a failure so that logging continues; the error only goes to
                // the console.
                Open();
                return metrics;
            }
        }
        public void Log(string message, System.Exception exception)
        {
            lock (locker)
            {
                // The message is written once as is, and if an exception is given it is written
                // again with an [Exception] prefix, followed by the exception chain.
                Message.Log(stream, message);
                Logging.Exception.Log(stream, message, exception);
            }
        }
        public void Log(byte[] data, Encoding encoding)
        {
            lock (locker)
            {
                Data.Log(stream, data, encoding);
            }
        }

        private static void Open()
        {
            // Opens in append mode, but only when no writer exists, a handle is held and a path is
            // set.
            if (stream == null &&
                 counter > 0 &&
                !string.IsNullOrEmpty(Path))
            {
                stream = new StreamWriter(Path, true);
            }
        }
        private static void Close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        private static class Message
        {
            public static void Log(StreamWriter stream, string message)
            {
                // Empty messages are skipped entirely, on the console and in the file.
                if (!string.IsNullOrEmpty(message))
                {
                    Console.WriteLine(message);

                    Timestamp.Log(stream, message);
                }
            }
        }
    }
}
