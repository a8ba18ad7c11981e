using System;
using System.IO;
using Xunit;

// The parts under test keep static state (log file, detected clients, settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talritra.Tests
{
    /// <summary>
    /// A folder relative to the working directory (Factory.Path.Normalize trims a leading '/'),
    /// removed afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = "t_" + Guid.NewGuid().ToString("N");

        public TempFolder() => Directory.CreateDirectory(Path);

        public string Write(string relativePath, string text)
        {
            string path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A game folder: the executable at the root and in bin/7666 (this test assembly carries
        /// the version attributes the detection reads).
        /// </summary>
        public string WriteClient(string relativePath)
        {
            string root = System.IO.Path.Combine(Path, relativePath);
            string build = System.IO.Path.Combine(root, "bin", "7666");
            Directory.CreateDirectory(build);
            File.Copy(typeof(TempFolder).Assembly.Location, System.IO.Path.Combine(root, "Korabli.exe"));
            File.Copy(typeof(TempFolder).Assembly.Location, System.IO.Path.Combine(build, "Korabli.exe"));
            return root;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
