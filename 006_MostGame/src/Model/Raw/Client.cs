/*
 * Describes one client as stored in XML: flags and path as attributes, and modifications, files
 * and settings as nullable child lists. The Files list comes from a factory that sorts entries by
 * name. This keeps equal configurations from producing different XML.
 */
using Talritra;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Most.Game.Model.Raw
{
    public class Client
    {
        /// <summary>
        /// A DefaultValue lets XmlSerializer leave out the attribute when it holds that value.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsEmpty { get; set; }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsActive { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>
        /// A null list is allowed.
        /// </summary>
        [XmlArray(IsNullable = true)]
        [XmlArrayItem("Modification")]
        [System.ComponentModel.DefaultValue(null)]
        public List<Modification> Modifications { get; set; }

        [XmlArray(IsNullable = true)]
        [XmlArrayItem("File")]
        [System.ComponentModel.DefaultValue(null)]
        public List<File> Files { get; set; }

        [XmlArray(IsNullable = true)]
        [XmlArrayItem("Setting")]
        [System.ComponentModel.DefaultValue(null)]
        public List<Setting> Settings { get; set; }
    }
}
