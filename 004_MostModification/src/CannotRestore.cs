namespace Most.Modification
{
    using Talritra;
    using System;
    using System.IO;

    /// <summary>
    /// Derives from DirectoryNotFoundException, so handlers that catch that type also catch a
    /// failed restore.
    /// </summary>
    public class CannotRestore : DirectoryNotFoundException
    {
        /// <summary>
        /// create for don`t delete modification files from Game folder
        /// </summary>
        public CannotRestore(string path, Exception exception) : base(TalritraException.Format("Most.Modifications.Error.CannotRestore.Format", path), exception)
        {
        }
    }
}
