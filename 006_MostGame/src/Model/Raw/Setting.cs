/*
 * Gives the XML shape of a named string value.
 */
using System.Xml.Serialization;

namespace Most.Game.Model.Raw
{
    public class Setting
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild the object.
        /// </summary>
        public Setting()
        {
            
        }
        public Setting(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
