using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Talritra.Storage
{
    /// <summary>
    /// What the publisher's game center keeps in the common application data folder.
    /// </summary>
    public static class ProgramData
    {
        /// <summary>
        /// Setting: the common application data folder (tests point it at a temp folder).
        /// </summary>
        public static string Path { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// The first non-empty line of a text file; null when the file is missing or unreadable.
        /// </summary>
        private static string ReadLine(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                    return System.IO.File.ReadLines(path).Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0);
            }
            catch (System.Exception exception)
            {
                Logger.Log(exception);
            }
            return null;
        }

        public static class TalritraGroup
        {
            public const string FolderName = "TalritraGroup";

            public static class GameCenter
            {
                public const string FolderName = "GameCenter";

                /// <summary>
                /// The game center's own data folder.
                /// </summary>
                public static string DataPath => System.IO.Path.Combine(ProgramData.Path ?? string.Empty, TalritraGroup.FolderName, FolderName);

                /// <summary>
                /// The game center's install folder, as it records it in data/lgc_path.dat.
                /// </summary>
                public static string Path => Factory.Path.Normalize(data.lgc_path.Value);

                public static class data
                {
                    public static string Path => System.IO.Path.Combine(DataPath, nameof(data));

                    public static class lgc_id
                    {
                        public const string FileName = "lgc_id.txt";

                        public static string Value => ReadLine(System.IO.Path.Combine(data.Path, FileName));
                    }

                    public static class lgc_path
                    {
                        public const string FileName = "lgc_path.dat";

                        public static string Value => ReadLine(System.IO.Path.Combine(data.Path, FileName));
                    }
                }

                public static class apps
                {
                    public static string Path => System.IO.Path.Combine(DataPath, nameof(apps));

                    /// <summary>
                    /// The game's installs: one file per install in apps/mk, each holding the
                    /// install folder. Empty when none are registered.
                    /// </summary>
                    public static class mk
                    {
                        public static string Path => System.IO.Path.Combine(apps.Path, nameof(mk));

                        public static string[] Paths
                        {
                            get
                            {
                                List<string> paths = new List<string>();

                                if (Directory.Exists(Path))
                                {
                                    foreach (string file in Directory.GetFiles(Path).OrderBy(file => file, StringComparer.Ordinal))
                                    {
                                        string path = Factory.Path.Normalize(ReadLine(file));

                                        if (!string.IsNullOrEmpty(path) && !paths.Contains(path))
                                            paths.Add(path);
                                    }
                                }

                                return paths.ToArray();
                            }
                        }
                    }

                    /// <summary>
                    /// The same installs under the name the UI reads.
                    /// </summary>
                    public static class game
                    {
                        public static string[] GetPaths => mk.Paths;
                    }
                }
            }
        }
    }
}
