using System.Collections.Generic;
using System.Linq;

using Talritra.Model;

using Vdf = ValveDataFormat;

namespace Talritra.Storage
{
    /// <summary>
    /// Reads Steam's own files (Valve data format, through 005's parser).
    /// </summary>
    public static class Steam
    {
        public const string FolderName = "steamapps";

        /// <summary>
        /// VDF strings escape the backslash: "C:\\Steam" stands for C:\Steam.
        /// </summary>
        private static string Unescape(string value) => value?.Replace(@"\\", @"\");

        public static class Library
        {
            public const string FileName = "libraryfolders.vdf";

            /// <summary>
            /// The library folders listed in steamapps/libraryfolders.vdf under the Steam folder:
            /// each numbered entry is either a section with a "path" (current format) or the path
            /// itself (old format). Empty when the file is missing or unreadable.
            /// </summary>
            public static string[] Load(string steamPath)
            {
                List<string> paths = new List<string>();
                List<Vdf.Model.Item> items = Vdf.Storage.Item.Load(Factory.Path.Combine(steamPath, FolderName, FileName));

                foreach (Vdf.Model.Item folder in items.FirstOrDefault()?.Children ?? new List<Vdf.Model.Item>())
                {
                    if (!int.TryParse(folder.Key, out _))
                        continue;

                    string path = folder.Children.Count > 0
                        ? Vdf.Factory.Item.Find(folder.Children, "path")?.Value
                        : folder.Value;

                    path = Factory.Path.Normalize(Unescape(path));
                    if (!string.IsNullOrEmpty(path) && !paths.Contains(path))
                        paths.Add(path);
                }

                return paths.ToArray();
            }
        }

        public static class Korabli
        {
            public const string CommonFolderName = "common";

            public static string ApplicationId => Registry.LocalMachine.Software.Microsoft.Windows.CurrentVersion.Uninstall.Steam.Korabli.ApplicationId;

            /// <summary>
            /// The game's folder in one library, from the library's appmanifest (AppState.installdir);
            /// null when the game is not installed there.
            /// </summary>
            public static string FindPath(string libraryPath)
            {
                string manifest = Factory.Path.Combine(libraryPath, FolderName, $"appmanifest_{ApplicationId}.acf");
                string installDir = Unescape(Vdf.Factory.Item.Find(Vdf.Storage.Item.Load(manifest), "AppState.installdir")?.Value);

                return string.IsNullOrEmpty(installDir) ? null : Factory.Path.Combine(libraryPath, FolderName, CommonFolderName, installDir);
            }

            /// <summary>
            /// A Steam install is laid out like the VK Play one; it is reported under the Steam
            /// platform.
            /// </summary>
            public static Client Load(string path) => VkPlayGameCenter.Game.Load(PlatformType.Steam, path);
        }
    }
}
