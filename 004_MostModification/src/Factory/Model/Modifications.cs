/*
 * Converts between the raw serializable modification records and the in-memory model.
 * Modification.Generate maps one record in either direction. Its nested Package class turns a
 * semicolon-joined transaction string into a list of files and back. A patch transaction equal to
 * the default is stored as null. Modifications.Generate builds a model set from a timestamp, four
 * file lists and the converted records. The reverse direction emits records sorted by name, or
 * null when the set is empty.
 */
namespace Most.Modification.Factory.Model
{
    using Most.Game.Model.Raw;
    using Most.Modification.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using M = Most.Modification.Model;
    using R = Most.Game.Model.Raw;

    public static class Modification
    {
        /// <summary>
        /// Maps model to raw. Enabled goes through the library boolean converter. A patch
        /// transaction equal to DefaultTransaction (0) is written as null, so a modification
        /// without a patch carries no patch value. Patch is read directly, so it must be set on the
        /// model.
        /// </summary>
        public static R.Modification Generate(Most.Modification.Model.Modification model)
        {
            if (model == null)
                return null;
            else
                return new R.Modification
                {
                    Name = model.Name,
                    Enabled = Talritra.Factory.Attribute.Boolean.Generate(model.Enabled),
                    PackageTransactions = Package.Generate(model.Package),
                    PatchTransaction = model.Patch.Transaction == M.Modification.DefaultTransaction ? null : model.Patch.Transaction.ToString()
                };
        }
        /// <summary>
        /// Inverse of the method above. An empty or missing patch transaction becomes
        /// DefaultTransaction; otherwise int.Parse reads it and throws on non-numeric text. Only
        /// Transaction is restored for patch and package files, so Path, Size and Destination keep
        /// their defaults.
        /// </summary>
        public static Most.Modification.Model.Modification Generate(R.Modification rawModel)
        {
            if (rawModel == null)
                return null;
            else
                return new Most.Modification.Model.Modification
                {
                    Name = rawModel.Name,
                    Enabled = Talritra.Factory.Attribute.Boolean.Generate(rawModel.Enabled),
                    Package = Package.Generate(rawModel.PackageTransactions),
                    Patch = new Most.Modification.Model.Modification.File { Transaction = string.IsNullOrEmpty(rawModel.PatchTransaction) ? M.Modification.DefaultTransaction : int.Parse(rawModel.PatchTransaction) }
                };
        }

        public static class Package
        {
            /// <summary>
            /// Splits "10;11" into two files with transactions 10 and 11. A null or empty string
            /// yields an empty list, never null. Each piece goes through int.Parse, so an empty
            /// piece such as one left by a trailing ';' throws FormatException.
            /// </summary>
            public static Most.Modification.Model.Modification.Files Generate(string rawTransactions)
            {
                Most.Modification.Model.Modification.Files files = new Most.Modification.Model.Modification.Files();

                if (!string.IsNullOrEmpty(rawTransactions))
                {
                    foreach (string rawTransaction in rawTransactions.Split(';'))
                    {
                        files.Add(new Most.Modification.Model.Modification.File
                        {
                            Transaction = int.Parse(rawTransaction)
                        });
                    }
                }

                return files;
            }
            /// <summary>
            /// Joins transactions in list order, so [10, 11] gives "10;11". A null package makes
            /// the lifted comparison false, so both a null and an empty package yield null rather
            /// than an empty string.
            /// </summary>
            public static string Generate(Most.Modification.Model.Modification.Files package)
            {
                return package?.Count > 0 ? string.Join(";", package.Select(file => file.Transaction.ToString())) : null;
            }
        }
    }
    /// <remarks> Учитывает «Korabli.Most.Files.Mods» для модов Game Version/Mods </remarks>
    public static class Modifications
    {
        public static M.Modifications Generate()
        {
            return Generate(DateTime.UtcNow);
        }
        /// <remarks> Сериализация не учитывает «Korabli.Most.Files.Mods» для модов Game Version/Mods </remarks>
        public static M.Modifications Generate(List<R.Modification> rawModel)
        {
            return Generate(DateTime.UtcNow, rawModel);
        }
        /// <summary>
        /// The parameter order is expected, actual, mods actual, mods expected. Each list is
        /// converted separately through the game files factory, and the four results go into one
        /// FileCollection on the new set.
        /// </summary>
        public static M.Modifications Generate(
            DateTime timestamp,
            List<R.Modification> rawModel = null,
            List<R.File> rawExpectedFiles = null,
            List<R.File> rawActualFiles = null,
            List<R.File> rawModsActualFiles = null,
            List<R.File> rawModsExpectedFiles = null
        )
        {
            M.Modifications model = new M.Modifications
            {
                Timestamp = timestamp,
                Files = new M.Modifications.FileCollection
                {
                    ResModsExpected = Most.Game.Factory.Model.Files.Generate(rawExpectedFiles),
                    ResModsActual = Most.Game.Factory.Model.Files.Generate(rawActualFiles),
                    ModsActual = Most.Game.Factory.Model.Files.Generate(rawModsActualFiles),
                    ModsExpected = Most.Game.Factory.Model.Files.Generate(rawModsExpectedFiles)
                }
            };
            // A null record list still returns a set carrying the timestamp and file lists, just
            // with no members. Records go into a hash set, so two records that compare fully equal
            // collapse into one.
            if (rawModel != null)
            {
                foreach (var temporaryModification in rawModel)
                    model.Add(Modification.Generate(temporaryModification));
            }

            return model;
        }
        /// <summary>
        /// Returns null rather than an empty list for a null or empty set, so nothing is written
        /// for it. Sorting by name makes the output order stable whatever order the hash set
        /// enumerates in.
        /// </summary>
        public static List<R.Modification> Generate(M.Modifications model)
        {
            List<R.Modification> rawModel = null;

            if (model != null && model.Count > 0)
            {
                rawModel = new List<R.Modification>();

                foreach (var item in model.OrderBy(x => x.Name))
                    rawModel.Add(Modification.Generate(item));
            }

            return rawModel;
        }
    }
}
