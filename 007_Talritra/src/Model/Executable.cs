/*
 * Describes one executable by folder and file name. Its full path and the path of lgc_api.exe in
 * the same folder are combined and normalized on every read.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Talritra.Model
{
    public class Executable : ICloneable
    {
        /// <summary>
        /// Shallow copy: the clone shares the same FileVersionInfo instance.
        /// </summary>
        public object Clone() => MemberwiseClone();

        #region Properties
        public FileVersionInfo VersionInfo { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string FullPath => Factory.Path.Combine(Path, FileName);
        public string GameCenterAPIPath => Factory.Path.Combine(Path, "lgc_api.exe");
        #endregion Properties
    }
}
