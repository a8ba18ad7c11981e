/*
 * Base for path and patch entries: an optional Realm attribute, with the value as element text, as
 * in <Path Realm="x">text</Path>. Clone is a member-wise copy that keeps the runtime subtype.
 * Equality compares only the two strings, so a Path and a Patch with the same realm and value are
 * equal.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class RealmValue : ICloneable
    {
        [XmlAttribute]
        [DefaultValue(null)]
        public string Realm { get; set; }

        [XmlText]
        public string Value { get; set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            RealmValue entity = obj as RealmValue;

            if (entity == null)
            {
                return false;
            }

            return entity.Realm == Realm && entity.Value == Value;
        }

        public override int GetHashCode()
        {
            return 
                (Realm?.GetHashCode() ?? int.MaxValue) ^
                (Value?.GetHashCode() ?? int.MaxValue);
        }
    }
}
