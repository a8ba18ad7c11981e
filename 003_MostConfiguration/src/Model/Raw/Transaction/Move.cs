/*
 * Copy subtype with no members of its own, so it also carries Load's two flags.
 */
using Talritra.Extensions;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw.Transaction
{
    public class Move : Copy
    {

    }
}
