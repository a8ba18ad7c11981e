/*
 * One modification name with its update state, written as XML attributes; XmlSerializer leaves out
 * a value equal to its DefaultValue.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Most.Configuration.Model.UpdatedModifications
{
    public class UpdatedModification
    {
        #pragma warning disable S101
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue(UpdatedModificationState.None)]
        public UpdatedModificationState State { get; set; }
        #pragma warning restore
    }
}
