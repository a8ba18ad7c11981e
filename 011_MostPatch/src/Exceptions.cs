/*
 * Defines the errors raised while reading and applying patches. Each derives from
 * KeyNotFoundException, so callers can catch them together. The message text comes from a Talritra
 * format key filled with the key and path, and for XElementsToMany also the match count.
 */
using System.Collections.Generic;
using Talritra;

namespace Most.Patch
{
    public class XElementsNotFound : KeyNotFoundException
    {
        public XElementsNotFound(string key, string path, System.Exception innerException = null)
            : base(TalritraException.Format("Most.Patch.Error.XElementsNotFound.Format", key, path), innerException) { }
    }

    public class XElementsToMany : KeyNotFoundException
    {
        public XElementsToMany(string key, int count, string path, System.Exception innerException = null)
            : base(TalritraException.Format("Most.Patch.Error.XElementsToMany.Format", count, key, path), innerException) { }
    }

    public class UnknownXElement : KeyNotFoundException
    {
        public UnknownXElement(string key, string path, System.Exception innerException = null)
            : base(TalritraException.Format("Most.Patch.Error.UnknownXElement.Format", key, path), innerException) { }
    }
}
