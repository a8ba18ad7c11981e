/*
 * A list of executables plus shared version and location data. Its full path joins Path and
 * SubPath on every read.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Talritra.Model
{
    public class Executables : List<Executable>, ICloneable
    {
        /// <summary>
        /// The copy gets its own list, with each executable cloned, while version info and strings
        /// are shared references. Adding or removing items on the copy therefore leaves the
        /// original list unchanged.
        /// </summary>
        public object Clone()
        {
            var executables = new Executables
            {
                VersionInfo = VersionInfo,
                ProductVersion = ProductVersion,
                Version = Version,
                SubPath = SubPath,
                Path = Path
            };

            foreach (var executable in this)
                executables.Add((Executable)executable.Clone());

            return executables;
        }

        #region Properties
        public FileVersionInfo VersionInfo { get; set; }
        public string ProductVersion { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string SubPath { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public string FullPath => Factory.Path.Combine(Path, SubPath);
        #endregion Properties
    }
}
