using Talritra;

using System;

namespace Most.UI.Helpers
{
    public class CannotOpenUrl : Exception
    {
        /// <summary>
        /// The message is built by TalritraException.Format from a resource key and the path.
        /// </summary>
        public CannotOpenUrl(string path, Exception innerException = null)
            : base(Talritra.TalritraException.Format("Most.Modifications.Url.Error.CannotOpen.Format", path), innerException) { }
    }
}
