/*
 * Transaction with two boolean flags. Each defaults to false, is omitted from the XML when false,
 * and reads as false when the attribute is absent.
 */
using Talritra.Extensions;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw.Transaction
{
    public class Load : Transaction
    {
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsRequired { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsProtected { get; set; }
    }
}
