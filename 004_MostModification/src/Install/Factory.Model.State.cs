/*
 * Compares the selected modification set with the installed one and fills a Model with the pending
 * action and its counts. State picks one file-list pair, then routes to Restore or Update
 * depending on how the recorded and actual file lists compare. Both branch on which sets are empty
 * and whether they match. The figures come from the static Metrics buckets, which every call
 * shares: State clears them, Count fills them, Concat or Apply moves their contents, and Log
 * prints them. One State call must therefore finish before the next begins.
 */
namespace Most.Modification.Install
{
    using Talritra;
    using Most.Game.Model;
    using Most.Modification.Model;
    using System.Collections.Generic;
    using System.Linq;
    using M = Model;

    /// <summary>
    /// <see cref="Model"/> generator
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Chooses Install, Update, Remove or Unknown and fills the counts. isCheckModFiles picks
        /// the res_mods (true) or the mods (false) pair of file lists.
        /// </summary>
        public static Model State(Modifications selected, Modifications actual, HashCodeRules hashCodeRules, HashSet<string> names, string cachePath, bool isCheckModFiles = true)
        {
            // Empties every bucket left over from the previous call. Without this, names and sizes
            // from an earlier comparison would carry into this model.
            Metrics.Clear();
            Model model = new Model();

            // With isCheckModFiles false, both locals hold the mods pair even though their names
            // say res_mods.
            Files resModsExpectedFiles = isCheckModFiles
                ? actual?.Files?.ResModsExpected
                : actual?.Files?.ModsExpected;

            Files resModsActualFiles = isCheckModFiles
                ? actual?.Files?.ResModsActual
                : actual?.Files?.ModsActual;

            // If any input is missing, the model keeps its default Unknown state with zero counts
            // and nothing is logged.
            if (names != null && selected != null && actual != null && resModsExpectedFiles != null && resModsActualFiles != null)
            {
                // Routing: if actual and expected are both empty, Update runs. If actual is empty
                // but expected is not, Restore runs. If actual has entries but expected is empty,
                // Update runs. If both have entries and match under hashCodeRules, Update runs; if
                // they differ, Restore runs.
                if (resModsActualFiles.IsEmpty)
                {
                    if (resModsExpectedFiles.IsEmpty)
                    {
                        Update(model, selected, actual, names, cachePath);
                    }
                    else
                        Restore(model, selected, actual, names, cachePath);
                }
                else if (resModsExpectedFiles.IsEmpty)
                {
                    Update(model, selected, actual, names, cachePath);
                    // из-за Patch модифика браться через Restore или через Update может дать разные FilesActual список
                }
                else if (resModsActualFiles.Match(resModsExpectedFiles, hashCodeRules))
                {
                    Update(model, selected, actual, names, cachePath);
                }
                else
                {
                    Restore(model, selected, actual, names, cachePath);
                }

                // Runs only on the path where a decision was made; Log itself also skips Unknown.
                Metrics.Log(model.State);
            }

            return model;
        }

        /// <summary>
        /// Runs when the actual files disagree with the recorded ones. Unlike Update, a selected
        /// set identical to the actual one still yields Update, with every named selected
        /// modification counted as Restore.
        /// </summary>
        private static void Restore(
            Model model,
            Modifications selected,
            Modifications actual,
            HashSet<string> names,
            string cachePath
        )
        {
            if (selected.IsEmpty)
            {
                if (actual.IsEmpty)
                {
                    model.State = M.States.Unknown;
                }
                else
                {
                    model.State = M.States.Remove;
                    // Counts only installed modifications whose names are in names; removal sets
                    // no download size.
                    model.Remove = Metrics.Remove.Select(actual, names);
                }
            }
            else
            {
                if (actual.IsEmpty)
                {
                    model.State = M.States.Install;
                    // Add counts only selected names found in names. SelectDownloadSize is not
                    // filtered by names and sums the uncached bytes of every selected
                    // modification.
                    model.Add = Metrics.Add.Select(selected, names);
                    model.AddDownload = Metrics.Add.SelectDownloadSize(selected, cachePath);
                }
                else if (selected.Match(actual))
                {
                    model.State = M.States.Update;
                    model.Restore = Metrics.Restore.Select(selected, names);
                    // As with Add, this size covers every selected modification, not just those
                    // counted.
                    model.RestoreDownload = Metrics.Restore.SelectDownloadSize(selected, cachePath);
                }
                else
                {
                    model.State = M.States.Update;

                    // Sorts each named modification into the Add, Remove, Enable, Disable, Changed
                    // and NotChanged buckets; see Count.
                    Metrics.Count(selected, actual, names, cachePath);

                    model.Add = Metrics.Add.Count;
                    model.AddDownload = Metrics.Add.DownloadSize;
                    model.Remove = Metrics.Remove.Count;
                    model.Enable = Metrics.Enable.Count;
                    model.Disable = Metrics.Disable.Count;
                    // Restore merges Changed and NotChanged, so modifications whose record is
                    // unchanged are counted too. Concat leaves both source buckets empty, so Log
                    // later prints nothing for them.
                    model.Restore = Metrics.Restore.Concat(Metrics.Changed, Metrics.NotChanged);
                    // Read after Concat, so it sums the merged sizes.
                    model.RestoreDownload = Metrics.Restore.DownloadSize;
                }
            }
        }
        /// <summary>
        /// Runs when the files agree with the record, or when no files were recorded. Identical
        /// selected and actual sets leave the state Unknown, meaning there is nothing to do.
        /// </summary>
        private static void Update(
            Model model,
            Modifications selected,
            Modifications actual,
            HashSet<string> names,
            string cachePath
        )
        {
            if (selected.IsEmpty)
            {
                if (actual.IsEmpty)
                {
                    model.State = M.States.Unknown;
                }
                else
                {
                    model.State = M.States.Remove;
                    model.Remove = Metrics.Remove.Select(actual, names);
                }
            }
            else
            {
                if (actual.IsEmpty)
                {
                    model.State = M.States.Install;
                    model.Add = Metrics.Add.Select(selected, names);
                    model.AddDownload = Metrics.Add.SelectDownloadSize(selected, cachePath);
                }
                else if (selected.Match(actual))
                {
                    model.State = M.States.Unknown;
                }
                else
                {
                    model.State = M.States.Update;

                    Metrics.Count(selected, actual, names, cachePath);

                    model.Add = Metrics.Add.Count;
                    model.AddDownload = Metrics.Add.DownloadSize;
                    model.Remove = Metrics.Remove.Count;
                    model.Enable = Metrics.Enable.Count;
                    model.Disable = Metrics.Disable.Count;
                    // Only Changed counts as an update here, so NotChanged modifications add
                    // nothing. Apply moves Changed into Update and empties it.
                    model.Update = Metrics.Update.Apply(Metrics.Changed);
                    // Read after Apply, so it reflects the moved sizes.
                    model.UpdateDownload = Metrics.Update.DownloadSize;
                }
            }
        }

        /// <summary>
        /// Named buckets, each holding modification names and per-name uncached download sizes.
        /// They are static, so their contents persist across State calls until Clear.
        /// </summary>
        protected static class Metrics
        {
            public static Value
                Add = new Value(),
                Remove = new Value(),
                Restore = new Value(),
                Enable = new Value(),
                Disable = new Value(),
                Update = new Value(),
                Changed = new Value(),
                NotChanged = new Value();
            public static void Clear()
            {
                Add.Clear();
                Remove.Clear();
                Restore.Clear();
                Disable.Clear();
                Enable.Clear();
                Update.Clear();
                Changed.Clear();
                NotChanged.Clear();
            }
            /// <summary>
            /// Classifies each selected modification whose name is in names. An exact match in
            /// actual (name, flag, package and patch) goes to NotChanged. Same name and flag with
            /// other files goes to Changed. A flipped flag goes to Enable or Disable. A new name
            /// goes to Add if enabled, else Disable. Installed names in names but absent from
            /// selected go to Remove. Example: selected {A on, B off} and actual {A on with another
            /// package, C} give A Changed, B Disable, C Remove.
            /// </summary>
            public static void Count(Modifications selected, Modifications actual, HashSet<string> names, string cachePath)
            {
                // The set dedupes by full equality, not by name, so it can hold two modifications
                // with one name (say differing only in Enabled). ToDictionary then throws
                // ArgumentException on the duplicate key.
                Dictionary<string, Modification> actualModifications = actual.ToDictionary(item => item.Name, item => item);

                foreach (var selectedModification in selected)
                {
                    if (names.Contains(selectedModification.Name))
                    {
                        // Uses the set's hash lookup with Modification.Equals, so this is a
                        // full-content comparison.
                        if (actual.Contains(selectedModification))
                            Metrics.NotChanged.Add(selectedModification, cachePath);
                        else
                        {
                            if (actualModifications.TryGetValue(selectedModification.Name, out Modification actualModification))
                            {
                                if (selectedModification.Enabled == actualModification.Enabled)
                                    Metrics.Changed.Add(selectedModification, cachePath);
                                else if (selectedModification.Enabled)
                                    Metrics.Enable.Add(selectedModification, cachePath);
                                else
                                    Metrics.Disable.Add(selectedModification, cachePath);
                            }
                            else
                            {
                                if (selectedModification.Enabled)
                                    Metrics.Add.Add(selectedModification, cachePath);
                                else
                                    Metrics.Disable.Add(selectedModification, cachePath);
                            }
                        }
                    }
                }

                // Names builds a new set on each read, so it is captured once before the loop.
                var selectedNames = selected.Names;

                foreach (var actualModification in actual)
                {
                    if (names.Contains(actualModification.Name) && !selectedNames.Contains(actualModification.Name))
                        Metrics.Remove.Add(actualModification, cachePath);
                }
            }
            /// <summary>
            /// Writes one buffered block headed by the state, followed by a line for each non-empty
            /// bucket; Unknown writes nothing.
            /// </summary>
            public static void Log(M.States state)
            {
                if (state != M.States.Unknown)
                {
                    using (new AppLogger.Buffered())
                    {
                        Logger.Log($"[Mods: {state}]");

                        Add.Log(nameof(Add));
                        Remove.Log(nameof(Remove));
                        Restore.Log(nameof(Restore));
                        Disable.Log(nameof(Disable));
                        Enable.Log(nameof(Enable));
                        Update.Log(nameof(Update));
                        Changed.Log(nameof(Changed));
                        NotChanged.Log(nameof(NotChanged));
                    }
                }
            }

            /// <summary>
            /// Names and DownloadSizes start null and are created on first use; Count and
            /// DownloadSize read 0 while they are null. Names can repeat a name, but DownloadSizes
            /// keeps one entry per name, so a repeated modification's size is summed once.
            /// </summary>
            public class Value
            {
                public List<string> Names;
                public Dictionary<string, long> DownloadSizes;
                public long Count => Names?.Count ?? 0;
                public long DownloadSize => DownloadSizes?.Sum(A => A.Value) ?? 0;
                public void Clear()
                {
                    DownloadSizes = null;
                    Names = null;
                }
                public void Add(string name)
                {
                    if (Names == null)
                        Names = new List<string>();

                    Names.Add(name);
                }
                /// <summary>
                /// Records the name and, the first time that name appears, the bytes of its package
                /// files that are absent from the cache.
                /// </summary>
                public void Add(Modification modification, string cachePath)
                {
                    if (DownloadSizes == null)
                        DownloadSizes = new Dictionary<string, long>();

                    Add(modification.Name);
                    if (!DownloadSizes.ContainsKey(modification.Name))
                    {
                        long size = GetModificationDownloadSize(modification, cachePath);
                        DownloadSizes.Add(modification.Name, size);
                    }
                }
                /// <summary>
                /// Replaces any existing names with the names in the set that are also in names.
                /// DownloadSizes is left as it was.
                /// </summary>
                public long Select(Modifications modifications, HashSet<string> names)
                {
                    Names = new List<string>(modifications.Where(modification => names.Contains(modification.Name)).Select(modification => modification.Name));
                    return Count;
                }
                /// <summary>
                /// Replaces the sizes with one entry per modification name in the set, unfiltered
                /// by names, and returns their sum.
                /// </summary>
                public long SelectDownloadSize(Modifications modifications, string cachePath)
                {
                    DownloadSizes = new Dictionary<string, long>();
                    foreach (var modification in modifications)
                    {
                        if (!DownloadSizes.ContainsKey(modification.Name))
                        {
                            long size = GetModificationDownloadSize(modification, cachePath);
                            DownloadSizes.Add(modification.Name, size);
                        }
                    }
                    return DownloadSize;
                }
                /// <summary>
                /// Sums Size for each package file whose cache path does not exist. With files of
                /// 100 and 50 bytes where only the first is cached, the result is 50. The patch
                /// file is not counted.
                /// </summary>
                private long GetModificationDownloadSize(Modification moification, string cachePath)
                {
                    long size = 0;
                    foreach (var file in moification.Package)
                    {
                        if (!Talritra.Storage.File.Exists(Talritra.Factory.Path.Combine(cachePath, file.Path)))
                            size += file.Size;
                    }
                    return size;
                }
                /// <summary>
                /// Takes over the lists and sizes of values1 and appends values2, then empties both sources.
                /// [a] and [b] give Names [a,b] and a count of 2.
                /// </summary>
                public long Concat(Value values1, Value values2)
                {
                    if (values1.Names != null)
                    {
                        if (values2.Names != null)
                        {
                            // values1's list is extended in place and reused, not copied.
                            values1.Names.AddRange(values2.Names);
                            Names = values1.Names;
                        }
                        else
                            Names = values1.Names;
                    }
                    else
                        Names = values2.Names;
                    // The sizes go with the names, each name counted once.
                    DownloadSizes = values1.DownloadSizes ?? values2.DownloadSizes;
                    // When only one side has sizes, that dictionary is taken as is. When both do,
                    // keys already present from values1 keep their size.
                    if (values1.DownloadSizes != null && values2.DownloadSizes != null)
                    {
                        foreach (var pair in values2.DownloadSizes)
                        {
                            if (!DownloadSizes.ContainsKey(pair.Key))
                                DownloadSizes.Add(pair.Key, pair.Value);
                        }
                    }

                    // Clear only drops the sources' references, so the list and dictionary now
                    // held by this value stay intact.
                    values1.Clear();
                    values2.Clear();

                    return Count;
                }
                /// <summary>
                /// Moves the list and sizes away from `values`, which is emptied.
                /// </summary>
                public long Apply(Value values)
                {
                    Names = values.Names;
                    DownloadSizes = values.DownloadSizes;
                    values.Clear();

                    return Count;
                }
                /// <summary>
                /// Names [A, B] under the title Add log as "Add=2 A; B".
                /// </summary>
                public void Log(string title)
                {
                    if (Count > 0)
                        Logger.Log($"{title}={Count} {string.Join("; ", Names)}");
                }
            }
        }
    }
}
