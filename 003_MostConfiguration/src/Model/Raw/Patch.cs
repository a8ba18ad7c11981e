/*
 * Realm-tagged value listed under an item's Patches; all of its members come from RealmValue.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Patch : RealmValue
    {

    }
}
