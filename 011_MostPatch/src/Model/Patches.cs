/*
 * Holds a patch file's patches in file order, along with its encoding, path and parsed document;
 * the constants name the root and child elements.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Talritra;

namespace Most.Patch.Model
{
    public class Patches : List<Patch>
    {
        public const string
            XDocumentsName = "XDocuments",
            XDocumentName = "XDocument";

        public string Encoding { get; set; }
        public string Path { get; set; }
        public XDocument Original { get; set; }
    }
}
