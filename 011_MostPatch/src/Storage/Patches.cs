/*
 * Reads a patch file, detecting its encoding, and builds the Model.Patches list from it.
 */
using System.Xml.Linq;
using Most.Patch.Model;

namespace Most.Patch.Storage
{
    public static class Patches
    {
        static public Model.Patches Load(string path)
        {
            var document = XDocument.Load(path);
            return Factory.Patches.Generate(path, document);
        }
    }
}
