/*
 * Realm-tagged value listed under an item's Paths; all of its members come from RealmValue.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Path : RealmValue
    {

    }
}
