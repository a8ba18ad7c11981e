/*
 * Runs the entry point of the transactions tool in-process on a temporary folder that holds a
 * windows-1251 .Transactions file and matching files on disk, then reads back the rewritten
 * entries. Each test passes one flag: -id numbers the entries, --size and -dt take size and
 * timestamp from disk, -a does all three, and a bad flag fails and prints the usage. Run captures
 * the console output and the exit code, then parses .Transactions so tests can check what changed
 * and what was left as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Most.Transactions.Tests
{
    /// <summary>
    /// Runs the tool's Main on a hand-made version folder. The folder is given relative to the
    /// working directory, as Talritra.Factory.Path.Normalize drops a leading '/'.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Three entries: a Copy and a Load whose files exist, and a Remove whose file does not;
        /// the Load already has Id 7 and a Z timestamp, while the others have timestamps without Z.
        /// </summary>
        private const string Original =
            "<Configuration Version=\"1.0.0.0\">\r\n  <Transactions>\r\n" +
            "    <Copy Timestamp=\"2024-03-05T14:07:09\">res_mods/gui/a.txt</Copy>\r\n" +
            "    <Load Timestamp=\"2024-03-05T14:07:09Z\" Id=\"7\">res_mods/ресурс.xml</Load>\r\n" +
            "    <Remove Timestamp=\"2024-03-05T14:07:09\">res_mods/missing.txt</Remove>\r\n" +
            "  </Transactions>\r\n</Configuration>";

        private readonly string folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "most-putty-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Encoding cp1251;

        public ProgramTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            cp1251 = Encoding.GetEncoding("windows-1251");
            File.WriteAllText(Path.Combine(folder, ".Transactions"), Original, cp1251);
            // Write times are set in UTC so the -dt test can expect exact timestamps; extra.txt
            // exists on disk but has no entry in .Transactions.
            Write("res_mods/gui/a.txt", "abc", new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Write("res_mods/ресурс.xml", "<a/>!", new DateTime(2022, 6, 7, 8, 9, 10, DateTimeKind.Utc));
            Write("extra.txt", "x", DateTime.UtcNow);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private void Write(string name, string text, DateTime lastWriteTimeUtc)
        {
            var path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
        }

        private (int code, string output, XElement[] entries) Run(params string[] flags)
        {
            // The relative folder is appended as the last argument, after the flags.
            var relative = Path.GetRelativePath(Environment.CurrentDirectory, folder);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            int code;
            try
            {
                // Main is reached through the assembly's entry point, so no separate process is
                // started; the boxed return value is the exit code.
                var main = typeof(Putty.Arguments).Assembly.EntryPoint;
                code = (int)main.Invoke(null, new object[] { flags.Append(relative).ToArray() });
            }
            finally { Console.SetOut(console); }

            // The file is read as windows-1251, the encoding the constructor wrote it in.
            var text = File.ReadAllText(Path.Combine(folder, ".Transactions"), cp1251);
            return (code, output.ToString(), XElement.Parse(text).Element("Transactions").Elements().ToArray());
        }

        private static string[] Values(XElement[] entries, string name) =>
            entries.Select(e => e.Attribute(name)?.Value).ToArray();

        [Fact]
        public void IdNumbersEntriesAndKeepsABackup()
        {
            var (code, _, entries) = Run("-id");

            Assert.Equal(0, code);
            Assert.Equal(new[] { "1", "2", "3" }, Values(entries, "Id"));
            // -id alone leaves Size unset on every entry.
            Assert.Equal(new string[3], Values(entries, "Size"));
            // The backup holds the file exactly as it was before the run.
            Assert.Equal(Original, File.ReadAllText(Path.Combine(folder, ".Transactions.backup"), cp1251));
        }

        [Fact]
        public void SizeComesFromTheFilesOnDiskAndReportsTheDifferences()
        {
            var (code, output, entries) = Run("--size");

            Assert.Equal(0, code);
            // Sizes are the byte counts of the files on disk: abc is 3 and <a/>! is 5; the missing
            // file gets none, and the existing Id 7 is kept because no numbering was asked for.
            Assert.Equal(new[] { "3", "5", null }, Values(entries, "Size"));
            Assert.Equal(new[] { null, "7", null }, Values(entries, "Id"));
            // Mismatches are reported in both directions: entries without a file, and files
            // without an entry.
            Assert.Contains("[Disk] Not exist files: 1" + Environment.NewLine + "res_mods/missing.txt", output);
            Assert.Contains("[.Transactions] Not exist files: 1" + Environment.NewLine + "extra.txt", output);
        }

        [Fact]
        public void DateTimeComesFromTheFilesOnDiskInTheFormOfEachEntry()
        {
            var (code, _, entries) = Run("-dt");

            Assert.Equal(0, code);
            // Each timestamp keeps the form of its entry: without Z stays without Z and with Z
            // keeps Z; the entry for the missing file keeps its old value.
            Assert.Equal(new[] { "2023-01-02T03:04:05", "2022-06-07T08:09:10Z", "2024-03-05T14:07:09" },
                Values(entries, "Timestamp"));
            Assert.Equal(new string[3], Values(entries, "Size"));
        }

        [Fact]
        public void AllSetsIdTimestampAndSize()
        {
            var (code, _, entries) = Run("-a");

            Assert.Equal(0, code);
            Assert.Equal(new[] { "1", "2", "3" }, Values(entries, "Id"));
            Assert.Equal(new[] { "3", "5", null }, Values(entries, "Size"));
            // The first entry's timestamp is refreshed from disk, as it is with -dt.
            Assert.Equal("2023-01-02T03:04:05", entries[0].Attribute("Timestamp").Value);
        }

        [Fact]
        public void BadArgumentListPrintsUsageAndFails()
        {
            // Flags are case-sensitive, so "--Size" is taken as a second PATH.
            var (code, output, _) = Run("--Size");

            Assert.Equal(1, code);
            Assert.Contains("Error: Duplicate PATH", output);
            Assert.Contains("Usage:", output);
            // On failure the transactions file is left unchanged and no backup is made.
            Assert.Equal(Original, File.ReadAllText(Path.Combine(folder, ".Transactions"), cp1251));
            Assert.False(File.Exists(Path.Combine(folder, ".Transactions.backup")));
        }
    }
}
