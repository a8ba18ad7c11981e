/*
 * Gives the XML shape of a file entry with name and size. It adds a variant that also carries a
 * hash-rule action number.
 */
using System.Xml.Serialization;

namespace Most.Game.Model.Raw
{
    public class FileAction : File, System.ICloneable
    {
        /// <summary>
        /// -1 matches HashCodeRules.Action.Exclude when the entry is cast.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(-1)]
        public int Action { get; set; } = -1;

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class File
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Size { get; set; }
    }
}
