using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Talritra.Factory
{
    public static class Xml
    {
        /// <summary>
        /// The trimmed text of a node; null for a missing node.
        /// </summary>
        public static class Value
        {
            public static string Generate(XmlNode xmlNode) => xmlNode?.InnerText?.Trim();

            /// <summary>
            /// Takes the first node of the list.
            /// </summary>
            public static string Generate(XmlNodeList xmlNodes) => xmlNodes != null && xmlNodes.Count > 0 ? Generate(xmlNodes[0]) : null;

            /// <summary>
            /// The first element named key anywhere in the document.
            /// </summary>
            public static string Generate(XDocument document, string key) => document?.Descendants(key).FirstOrDefault()?.Value?.Trim();
        }
    }
}
