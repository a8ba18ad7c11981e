/*
 * Reads a realm code from XML nodes and upper-cases it, passing null through.
 */
using System.Xml;

namespace Talritra.Factory
{
    public static class Realm
    {
        public static string Generate(XmlNodeList xmlNodes)
            => Factory.Xml.Value.Generate(xmlNodes)?.ToUpper();
    }
}
