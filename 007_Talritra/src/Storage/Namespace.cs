using System.Xml.Serialization;

namespace Talritra.Storage
{
    public static class Namespace
    {
        /// <summary>
        /// An empty namespace set, so XmlSerializer writes no xmlns:xsi / xmlns:xsd attributes.
        /// </summary>
        public static XmlSerializerNamespaces Serializer
        {
            get
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                return namespaces;
            }
        }
    }
}
