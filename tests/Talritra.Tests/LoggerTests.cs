/*
 * Creates an AppLogger on a temporary folder, then logs both directly and through the static
 * Logger inside Buffered scopes. It then packs the log into a zip and checks what the file and the
 * archive hold. The finally clears the global log path so later tests don't write into the deleted
 * folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Talritra.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesToTheAppLoggerFileAndPacksIt()
        {
            using var folder = new TempFolder();
            try
            {
                var logger = new AppLogger(folder.Path);
                logger.Log("first line");
                using (new AppLogger.Buffered())
                {
                    // Lines logged through the static Logger inside Buffered still reach the same
                    // file, as checked below.
                    Logger.Log("buffered line");
                    Logger.Log("failed", new InvalidOperationException("boom"));
                }

                var metrics = Logger.Pack(out string package);

                string text = File.ReadAllText(logger.Path);
                Assert.Contains("first line", text);
                Assert.Contains("buffered line", text);
                Assert.Contains("boom", text);
                // Pack reports exactly one metric entry for this log.
                Assert.Equal(1, metrics.Count);
                using (var archive = ZipFile.OpenRead(package))
                    Assert.Equal(AppLogger.FileName, Assert.Single(archive.Entries).Name);

                // Packed while the file is held open: the package still holds the last line.
                using (new AppLogger.Buffered())
                {
                    Logger.Log("late line");
                    // Packing inside a Buffered scope still puts the line just logged into the
                    // archive.
                    Logger.Pack(out package);
                }
                using (var archive = ZipFile.OpenRead(package))
                using (var reader = new StreamReader(archive.Entries[0].Open()))
                    Assert.Contains("late line", reader.ReadToEnd());
            }
            finally
            {
                Logging.Stream.Path = null;
            }
        }
    }
}
