namespace Most.Modification
{
    using System;
    using Talritra;

    public class CannotInstall : Exception
    {
        /// <summary>
        /// create for don`t delete modification files from Game folder
        /// </summary>
        public CannotInstall(string path, Exception innerException = null) : base(TalritraException.Format("Most.Modifications.Error.CannotInstall.Format", path), innerException)
        {
        }
    }
}
