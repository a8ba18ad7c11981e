/*
 * Wraps a parsed XML document and the file path it came from into a Model.Document.
 */
using System.Xml.Linq;
using Talritra;

namespace Most.Patch.Factory
{
    static public class Document
    {
        static public Model.Document Generate(string path, XDocument original)
        {
            return new Model.Document { Path = path,  Original = original };
        }
    }
}
