/*
 * Base serialized transaction: timestamp, optional id, destination and size attributes, with the
 * path as element text. Clone is a member-wise copy that keeps the runtime subtype. Equality and
 * hashing use only Timestamp and Path, so transactions of different subtypes, or with different
 * destinations or sizes, compare equal when those two fields match.
 */
using Talritra.Extensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw.Transaction
{
    public class Transaction : ICloneable
    {
        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Id { get; set; }

        [XmlText]
        public string Path { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Destination { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public long Size { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            Transaction entity = obj as Transaction;

            if (entity == null)
            {
                return false;
            }

            return entity.Timestamp == Timestamp && entity.Path == Path;
        }

        public override int GetHashCode()
        {
            return Timestamp.GetHashCode() ^ (Path?.GetHashCode() ?? int.MaxValue);
        }
    }
}
