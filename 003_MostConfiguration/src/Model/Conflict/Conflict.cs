/*
 * Serialized conflict entry carrying a single Names attribute, which is left out of the XML when
 * null.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Conflict
{
    public class Conflict
    {
        [XmlAttribute]
        [DefaultValue(null)]
        public string Names { get; set; } 
    }
}
