/*
 * Holds a target XML document together with the path it is saved back to.
 */
using System.Xml.Linq;

namespace Most.Patch.Model
{
    public class Document
    {
        public string Path { get; set; }
        public XDocument Original { get; set; }
    }
}
