/*
 * Builds a temporary cache folder holding version-named subfolders plus Shared and Videos, then
 * points the global storage path at it. It then checks how VersionChecker lists and ranks what it
 * finds there, and restores the path afterwards.
 */
using System;
using System.IO;
using Most.Common.Services.AutoupdateServise;
using Most.UI.Services.ModUpdateDataProvider;
using Xunit;

namespace Most.UI.Tests
{
    /// <summary>
    /// The versions the mod updater finds in the local configuration cache (the main window's
    /// "check updates" command ends here).
    /// </summary>
    public class VersionCheckerTests
    {
        /// <summary>
        /// Log discards messages, but LogError throws, so any error the checker reports fails the
        /// test instead of passing quietly.
        /// </summary>
        private sealed class Sink : IModUpdateDataProviderLogger
        {
            public void Log(string message) { }
            public void LogError(string message) => throw new InvalidOperationException(message);
        }

        [Fact]
        public void LocalVersionsPutSharedFirstSortNumericallyAndSkipVideos()
        {
            // Storage paths are taken relative to the working directory.
            var root = "versions-" + Guid.NewGuid().ToString("N");
            // The storage path is process-wide static state, so it is saved here and put back in
            // finally for the tests that run after this one.
            var previous = Most.Configuration.Storage.Raw.Storage.Path;
            try
            {
                foreach (var name in new[] { "12.10.0.0", "Videos", "12.9.1.0", "Shared" })
                {
                    Directory.CreateDirectory(Path.Combine(root, ".Cache", name));
                }
                Most.Configuration.Storage.Raw.Storage.Path = root;

                var checker = new VersionChecker(new Sink());
                var versions = checker.FindAllLocalVersions();

                Assert.Equal(new[] { "Shared", "12.9.1.0", "12.10.0.0" }, versions);
                Assert.Equal("12.10.0.0", checker.GetMaxValidVersion(versions));
            }
            finally
            {
                Most.Configuration.Storage.Raw.Storage.Path = previous;
                // The recursive delete also removes the .Cache subfolders.
                Directory.Delete(root, true);
            }
        }
    }
}
