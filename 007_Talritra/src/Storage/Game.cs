/*
 * Locates and reads a Korabli installation. It covers the numeric build folders, the executables
 * in each, the realm from res\engine_config.xml, the realm and client version from
 * preferences.xml, and the mod folders. The central path is ExpectedOrMaximumVersion, which scans
 * every numeric subfolder and loads its executables through Storage.Executables. It returns either
 * the folder matching an expected version and build or the one with the highest version.
 * Extensions.Load also creates the mod folders when they are absent, so it writes to disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

using Talritra.Model;

namespace Talritra.Storage
{
    public static class Game
    {
        public const string Abbreviation = "\"Мир Кораблей\"";

        /// <summary>
        /// Creates the res-mods and mods folders named by extensions if they are missing;
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static void CheckversionFoldersExists(Talritra.Model.Extensions extensions)
        {
            if (!Directory.Exists(extensions.PathResMods))
            {
                Directory.CreateDirectory(extensions.PathResMods);
            }

            if (!Directory.Exists(extensions.PathMods))
            {
                Directory.CreateDirectory(extensions.PathMods);
            }
        }

        public static class Binary
        {
            public const string FolderName = "bin";

            /// <summary>
            /// Returns the normalized subfolders of path whose names parse as integers, for example
            /// 7666 is kept while tmp is dropped; a missing path makes GetDirectories throw to the
            /// caller.
            /// </summary>
            public static string[] CollectPaths(string path)
            {
                List<string> paths = new List<string>();

                foreach (string directory in Directory.GetDirectories(path))
                {
                    if (int.TryParse(Path.GetFileName(directory), out _))
                    {
                        paths.Add(Factory.Path.Normalize(directory));
                    }
                }

                return paths.ToArray();
            }
        }

        public static class Executable
        {
            public const string FileName = "Korabli.exe";

            public static Talritra.Model.Executable Load(string path)
            {
                return Talritra.Storage.Executable.Load(path, FileName);
            }
        }

        public static class Executables
        {
            /// <summary>
            /// Tried in this order: bin64\Korabli64.exe, then Korabli.exe in the folder itself;
            /// Replace inserts 64 before the dot, turning Korabli.exe into Korabli64.exe.
            /// </summary>
            public static IEnumerable<KeyValuePair<string, string>> Folders = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>($"bin64", Executable.FileName.Replace(".", $"64.")),
                new KeyValuePair<string, string>(string.Empty, Executable.FileName)
            };

            public static Talritra.Model.Executables Load(string path)
            {
                return Storage.Executables.Load(path, Folders);
            }

            /// <exception cref="CannotDetectVersion"></exception>
            public static Talritra.Model.Executables MaximumVersion(string path)
            {
                return ExpectedOrMaximumVersion(path, Talritra.Version.Zero, 0);
            }

            /// <exception cref="CannotDetectVersion"></exception>
            public static Talritra.Model.Executables ExpectedOrMaximumVersion(string path, System.Version expectedVersion, PlatformType platform, int expectedBuild = 0)
            {
                return ExpectedOrMaximumVersion(path, expectedVersion, expectedBuild);
            }

            /// <exception cref="CannotDetectVersion"></exception>
            public static Talritra.Model.Executables ExpectedOrMaximumVersion(string path, System.Version expectedVersion, int expectedBuild)
            {
                // Returns the first folder whose version and build both equal the expected ones.
                // Otherwise it returns the folder with the strictly highest version, so on a tie
                // the folder listed first is kept. Throws CannotDetectVersion when no folder
                // produced a version above zero.
                Talritra.Model.Executables executables = null;
                System.Version maximumVersion = Talritra.Version.Zero;
                List<string> files = new List<string>();

                foreach (string binaryPath in Binary.CollectPaths(path))
                {
                    try
                    {
                        // A folder whose Load throws is skipped before its name is recorded; a
                        // folder that loads is recorded in files even if its build fails to parse,
                        // so the exception message lists those folders.
                        Talritra.Model.Executables tempExecutables = Load(binaryPath);
                        files.Add(Path.GetFileName(binaryPath));
                        // An empty or missing version string gives Zero, which never exceeds the
                        // starting maximum, so such a folder is never chosen.
                        System.Version version = Talritra.Version.Generate(tempExecutables?.Version);
                        // The build number is the last comma- or dot-separated part of the
                        // product version, for example "0, 9, 23, 7666" or "0.9.23.7666" gives
                        // 7666. A missing or non-numeric value throws, and that folder is skipped.
                        int build = int.Parse(tempExecutables.VersionInfo?.ProductVersion.Split(',', '.').Last());
                        Logger.Log($"[Executables][{tempExecutables.Version}] {binaryPath}");
                        // A match returns at once without scanning the remaining folders; the Zero
                        // check keeps MaximumVersion from ever matching here.
                        if (expectedVersion != Talritra.Version.Zero && expectedVersion == version && expectedBuild == build)
                        {
                            Logger.Log("[Executables] Found expected version: " + tempExecutables.Version);
                            return tempExecutables;
                        }

                        if (version > maximumVersion)
                        {
                            maximumVersion = version;
                            executables = tempExecutables;
                        }
                    }
                    catch
                    {
                    }
                }

                if (executables == null)
                {
                    throw new CannotDetectVersion(path, string.Join(", ", files));
                }

                Logger.Log("[Executables] Found maximum version: " + executables.Version);
                return executables;
            }
        }

        public static class EngineConfig
        {
            public const string FolderName = "res";

            public static class XPath
            {
                public const string Realm = "customization/currentRealm";
            }

            public const string FileName = "engine_config.xml";

            /// <summary>
            /// Reads the realm from path\res\engine_config.xml at customization/currentRealm
            /// through Realm.Load.
            /// </summary>
            public static Talritra.Model.EngineConfig Load(string path)
            {
                Logger.Log("[EngineConfig][Load]" + path);
                Talritra.Model.EngineConfig engineConfig = new Model.EngineConfig
                {
                    Realm = Realm.Load(Factory.Path.Combine(path, FolderName), FileName, XPath.Realm),
                };

                return engineConfig;
            }
        }

        public static class Preferences
        {
            public static class XPath
            {
                public const string Realm = "scriptsPreferences/customization/currentRealm";
                public const string Version = "clientVersion";
            }

            public static class TextPath
            {
                public const string Realm = "currentRealm";
                public const string Version = "clientVersion";

                public static readonly string[] Tags = new[] { Realm, Version };
            }

            public const string FileName = "preferences.xml";

            /// <summary>
            /// Returns null when path has no preferences.xml. Otherwise the currentRealm and
            /// clientVersion tags are read through Text.Load. A missing tag leaves its variable
            /// null, giving a null Realm, and Version.Normalize returns a null version unchanged.
            /// </summary>
            public  static Talritra.Model.Preferences Load(string path)
            {
                if (!File.Exists(Factory.Path.Combine(path, FileName)))
                {
                    Logger.Log($"Preferences file {path} not exist");
                    return null;
                }

                Logger.Log("[Preferences][Load]" + path);
                Dictionary<string, string> values = Text.Load(Factory.Path.Combine(path, FileName), TextPath.Tags);
                values.TryGetValue(TextPath.Realm, out string realm);
                values.TryGetValue(TextPath.Version, out string version);

                Talritra.Model.Preferences preferences = new Model.Preferences
                {
                    Realm = realm?.ToUpper(),
                    Version = Talritra.Version.Normalize(version),
                };

                return preferences;
            }
        }

        public static class Paths
        {
            public const string FileName = "paths.xml";

            public static string FullPath(string path)
            {
                return Factory.Path.Combine(path, FileName);
            }
        }

        public static class Extensions
        {
            /// <summary>
            /// The folders are created before the log line, so a failing CreateDirectory throws
            /// from here without logging.
            /// </summary>
            public static Talritra.Model.Extensions Load(string path)
            {
                Talritra.Model.Extensions extensions = Factory.Extensions.Generate(path);

                CheckversionFoldersExists(extensions);
                Logger.Log("[Extensions][Load]" + extensions.Path);
                return extensions;
            }
        }

        public static class Custom
        {
            /// <summary>
            /// Delegates to TalritraGameCenter.Game.Load with the platform and path unchanged.
            /// </summary>
            public static Talritra.Model.Client Load(PlatformType platform, string path)
            {
                return TalritraGameCenter.Game.Load(platform, path);
            }
        }
    }
}
