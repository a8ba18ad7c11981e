/*
 * Holds a game's root path and installed version folder name, and derives its res_mods, mods and
 * mods/configs paths, each combined and normalized on every read. ResModsPath and ModsPath are
 * aliases, and a null version folder name makes the versioned path equal to res_mods itself.
 */
using System;

namespace Talritra.Model
{
    public class Extensions : ICloneable
    {
        public const string FolderName = "res_mods";
        public const string FolderNameMods = "mods";
        public const string FolderNameConfigs = "configs";

        /// <summary>
        /// A shallow copy is enough, since both stored properties are strings.
        /// </summary>
        public object Clone() => MemberwiseClone();

        public string Path { get; set; }
        public string VersionFolderName { get; set; }
        public string PathResMods => Factory.Path.Combine(Path, FolderName);
        public string PathMods => Factory.Path.Combine(Path, FolderNameMods);
        public string PathModsConfigs => Factory.Path.Combine(PathMods, FolderNameConfigs);
        public string ResModsPath => PathResMods;
        public string ModsPath => PathMods;
        /// <summary>
        /// The res_mods subfolder named after the installed version, for example res_mods/5.
        /// </summary>
        public string ResModsPathVersioned => Factory.Path.Combine(PathResMods, VersionFolderName);
    }
}
