/*
 * Gives the XML shape of one mod entry. It stores its name, enabled state and transaction fields,
 * all as string attributes.
 */
using System.Xml.Serialization;

namespace Most.Game.Model.Raw
{
    /// <summary>
    /// Класс представляет собой информацию о моде
    /// </summary>
    public class Modification
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Left out of the XML when null.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(null)]
        public string Enabled { get; set; }

        [XmlAttribute]
        public string PackageTransactions { get; set; }

        [XmlAttribute]
        public string PatchTransaction { get; set; }
    }
}
