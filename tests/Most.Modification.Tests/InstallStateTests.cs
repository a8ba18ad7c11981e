/*
 * Lays out a client's installed set in a temporary folder and checks how InstallState.State
 * compares it with a selection. The tests check the resulting state and the add, update, restore
 * and remove counts with their download sizes, where a package already in the cache folder adds
 * nothing. Install writes files into res_mods and mods, saves A and B the way the engine does and
 * reads them back as the actual set. Mod and Selection build the selected side, giving each
 * modification a single package file with a transaction, a path and a size. Dispose deletes the
 * folder after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Most.Game.Model;
using Xunit;
using M = Most.Modification.Model;
using R = Most.Game.Model.Raw;
using InstallState = Most.Modification.Install.Factory;
using States = Most.Modification.Install.Model.States;

namespace Most.Modification.Tests
{
    /// <summary>
    /// Install state and download sizes of a client's installed set against a selection.
    /// </summary>
    public class InstallStateTests : IDisposable
    {
        // Talritra paths drop a leading '/', so the temp folder is addressed relative to the
        // working directory.
        private readonly string root = Path.GetRelativePath(Environment.CurrentDirectory,
            Path.Combine(Path.GetTempPath(), "most-install-" + Guid.NewGuid().ToString("N")));
        private string ResMods => Path.Combine(root, "res_mods");
        private string Mods => Path.Combine(root, "mods");
        private string Cache => Path.Combine(root, "cache");

        private static readonly HashSet<string> Names = new HashSet<string> { "A", "B", "C" };

        /// <summary>
        /// The saved list is written into res_mods itself, and this rule marks its file name
        /// Exclude.
        /// </summary>
        private static readonly HashCodeRules Rules = new HashCodeRules
        {
            { Storage.Modifications.FileName, HashCodeRules.Action.Exclude }
        };

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static void Write(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        /// <summary>
        /// Size is the download size counted when the package file is missing from the cache. The
        /// empty Patch file adds no transaction.
        /// </summary>
        private static M.Modification Mod(string name, int transaction, string path, long size) => new M.Modification
        {
            Name = name,
            Enabled = true,
            Package = new M.Modification.Files { new M.Modification.File { Transaction = transaction, Path = path, Size = size } },
            Patch = new M.Modification.File()
        };

        private static M.Modifications Selection(params M.Modification[] modifications)
        {
            var model = Most.Modification.Factory.Model.Modifications.Generate();
            foreach (var modification in modifications) model.Add(modification);
            return model;
        }

        /// <summary>
        /// A and B (transactions 1 and 2) installed with files in res_mods and mods, saved the way
        /// the engine saves them, then read back as the client's actual set.
        /// </summary>
        private M.Modifications Install()
        {
            // The byte counts 3, 4 and 5 only give the files distinct content. The download sizes
            // come from the selection side.
            Write(Path.Combine(ResMods, "gui", "a.png"), 3);
            Write(Path.Combine(ResMods, "gui", "b.png"), 4);
            Write(Path.Combine(Mods, "pack", "x.bin"), 5);
            var raw = new List<R.Modification>
            {
                new R.Modification { Name = "A", Enabled = "true", PackageTransactions = "1" },
                new R.Modification { Name = "B", Enabled = "true", PackageTransactions = "2" }
            };
            // The installed set is built from the raw list plus the files found in res_mods and
            // mods, saved into res_mods, and then read back from both folders.
            var installed = Most.Modification.Factory.Model.Modifications.Generate(DateTime.UtcNow, raw,
                Most.Game.Storage.Model.Raw.Files.Deserialize(ResMods), null, null,
                Most.Game.Storage.Model.Raw.Files.Deserialize(Mods));
            Storage.Modifications.Serialize(ResMods, installed);

            return Storage.Modifications.Deserialize(ResMods, Mods);
        }

        [Fact]
        public void ChangedSelectionCountsAddsAndUpdatesWithMissingDownloads()
        {
            var actual = Install();
            // A keeps transaction 1, B moves from 2 to 3, and C is new with transaction 4.
            var selected = Selection(Mod("A", 1, "a.zip", 10), Mod("B", 3, "b3.zip", 30), Mod("C", 4, "c.zip", 40));

            var model = InstallState.State(selected, actual, Rules, Names, Cache);

            Assert.Equal(States.Update, model.State);
            // Trace: C is the single add, with 40 to download because the cache is empty. B is the
            // single update, with 30. Nothing is removed or restored.
            Assert.Equal((1, 40, 1, 30, 0, 0), (model.Add, model.AddDownload, model.Update, model.UpdateDownload, model.Remove, model.Restore));
        }

        [Fact]
        public void SetsWhosePackagesDifferInFileOrderOrARepeatedFileDiffer()
        {
            M.Modification Packed(params int[] transactions)
            {
                var modification = Mod("A", 1, "a.zip", 10);
                modification.Package.Clear();
                foreach (var transaction in transactions)
                    modification.Package.Add(new M.Modification.File { Transaction = transaction });
                return modification;
            }

            // Order counts: packages 1,2 and 2,1 differ, and a repeated transaction 5,5 does not
            // match an empty package.
            Assert.False(Selection(Packed(1, 2)).Equals(Selection(Packed(2, 1))));
            Assert.False(Selection(Packed(5, 5)).Match(Selection(Packed())));
            Assert.True(Selection(Packed(1, 2)).Equals(Selection(Packed(1, 2))));
        }

        [Fact]
        public void DamagedInstallIsRestoredWithMissingDownloads()
        {
            Install();
            File.Delete(Path.Combine(Mods, "pack", "x.bin"));
            var actual = Storage.Modifications.Deserialize(ResMods, Mods);
            var same = Selection(Mod("A", 1, "a.zip", 10), Mod("B", 2, "b.zip", 20));

            // res_mods is intact, so only the mods folder pass sees the damage.
            Assert.Equal(States.Unknown, InstallState.State(same, actual, Rules, Names, Cache).State);
            // With the mods-folder check off, both installed mods are restored. Neither package is
            // cached, so 10 + 20 = 30 bytes are to be downloaded.
            var model = InstallState.State(same, actual, Rules, Names, Cache, isCheckModFiles: false);
            Assert.Equal((States.Update, 2, 30), (model.State, model.Restore, model.RestoreDownload));

            // A changed selection restores the kept and the changed mods; only uncached bytes count.
            File.Delete(Path.Combine(ResMods, "gui", "a.png"));
            actual = Storage.Modifications.Deserialize(ResMods, Mods);
            // Only b3.zip is in the cache, and a file of one byte is enough for it to count as
            // present.
            Write(Path.Combine(Cache, "b3.zip"), 1);
            var changed = Selection(Mod("A", 1, "a.zip", 10), Mod("B", 3, "b3.zip", 30));
            model = InstallState.State(changed, actual, Rules, Names, Cache);
            // A and B are both restored, but only a.zip's 10 bytes need downloading.
            Assert.Equal((States.Update, 2, 10), (model.State, model.Restore, model.RestoreDownload));
        }
    }
}
