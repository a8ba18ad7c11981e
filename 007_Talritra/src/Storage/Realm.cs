using System.Xml;

namespace Talritra.Storage
{
    public static class Realm
    {
        /// <summary>
        /// Reads the realm (upper case) at the XPath, taken from the root element, in
        /// folder/fileName; null when the file is missing or holds no such node.
        /// </summary>
        public static string Load(string folder, string fileName, string xpath)
        {
            string path = Factory.Path.Combine(folder, fileName);

            if (!File.Exists(path))
            {
                Logger.Log($"[Realm][Load] {path} not exist");
                return null;
            }

            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch (System.Exception exception)
            {
                throw new CannotLoadFile(path, exception);
            }

            return Factory.Realm.Generate(document.DocumentElement?.SelectNodes(xpath));
        }
    }
}
