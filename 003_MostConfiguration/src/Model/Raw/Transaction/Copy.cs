/*
 * Load subtype with no members of its own; it is told apart from Load only by its type.
 */
using Talritra.Extensions;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw.Transaction
{
    public class Copy : Load
    {

    }
}
