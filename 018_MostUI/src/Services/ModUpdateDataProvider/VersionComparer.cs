/*
 * Orders version strings with Talritra's Version.Compare for any API needing IComparer<string>.
 */
using Talritra;
using System.Collections.Generic;

namespace Most.UI.Services.ModUpdateDataProvider
{
    public class VersionComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return Version.Compare(x, y);
        }
    }
}
