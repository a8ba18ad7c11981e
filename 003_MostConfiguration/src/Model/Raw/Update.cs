/*
 * Serialized update entry: a timestamp written as a fixed-format attribute, plus a list of
 * per-language HTML texts. The DateTime property is ignored by the serializer and reaches XML only
 * through the string property, which formats and parses with the same pattern. Equality compares
 * only the timestamp, and the hash is taken from the timestamp's formatted string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;
using Talritra.Extensions;
using Most.Configuration.Model.UpdatedModifications;

namespace Most.Configuration.Model.Raw
{
    public class Update : ICloneable
    {
        /// <summary>
        /// Day, month and four-digit year, then 24-hour time to the second. Sub-second parts are
        /// dropped when writing, so a value read back can differ from the one written.
        /// </summary>
        public const string UpdateDateTimeStringFormat = "dd.MM.yyyy HH:mm:ss";

        [XmlIgnore]
        public DateTime UpdateDateTime { get; set; }

        [XmlAttribute]
        public string UpdateDateTimeString 
        {
            get { return UpdateDateTime.ToString(UpdateDateTimeStringFormat); }
            set { UpdateDateTime = value.ToDateTime(UpdateDateTimeStringFormat); }
        }

        [XmlArray("Localizations")]
        [XmlArrayItem(typeof(UpdateLocalization), ElementName = "UpdateLocalization")]
        public List<UpdateLocalization> Localizations { get; set; }

        public object Clone() 
        {
            Update clone = new Update();

            clone.UpdateDateTime = UpdateDateTime;
            clone.Localizations = new List<UpdateLocalization>();

            foreach (UpdateLocalization localization in Localizations)
            {
                clone.Localizations.Add((UpdateLocalization)localization.Clone());
            }

            return clone;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Update entity = obj as Update;

            if (entity == null)
            {
                return false;
            }

            return entity.UpdateDateTime == UpdateDateTime;
        }

        public override int GetHashCode()
        {
            return UpdateDateTimeString?.GetHashCode() ?? int.MaxValue;
        }
    }
}
