/*
 * Builds a Model.Patch around one XDocument element of a patch file.
 */
using System.Xml.Linq;
using Talritra;

namespace Most.Patch.Factory
{
    static public class Patch
    {
        static public Model.Patch Generate(XElement root)
        {
            return new Model.Patch { Root = root };
        }
    }
}
