/*
 * Serialized localized text for one language: name, description, attention and hyperlink texts,
 * plus optional url, movie and preview values. Equality compares all eight strings. The hash XORs
 * them, with int.MaxValue standing in for each null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Localization : ICloneable
    {
        [XmlAttribute]
        public string Language { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Url { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Movie { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Preview { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Attention { get; set; }

        [XmlAttribute]
        public string Hyperlink { get; set; }

        public object Clone()
        {
           // MemberwiseClone copies every field reference. Because all fields are strings, which
           // cannot be changed in place, the clone can have any property reassigned without
           // affecting the source.
           return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Localization entity = obj as Localization;

            if (entity == null)
            {
                return false;
            }

            return 
                entity.Language == Language &&
                entity.Name == Name &&
                entity.Url == Url &&
                entity.Movie == Movie &&
                entity.Preview == Preview &&
                entity.Description == Description &&
                entity.Attention == Attention &&
                entity.Hyperlink == Hyperlink;
        }

        public override int GetHashCode()
        {
            // Across eight fields, any two that hold the same text cancel out: if Url and Movie
            // are equal, their contributions vanish. Records that swap values between fields also
            // hash alike.
            return
                (Language?.GetHashCode() ?? int.MaxValue) ^
                (Name?.GetHashCode() ?? int.MaxValue) ^
                (Url?.GetHashCode() ?? int.MaxValue) ^
                (Movie?.GetHashCode() ?? int.MaxValue) ^
                (Preview?.GetHashCode() ?? int.MaxValue) ^ 
                (Description?.GetHashCode() ?? int.MaxValue) ^
                (Attention?.GetHashCode() ?? int.MaxValue) ^
                (Hyperlink?.GetHashCode() ?? int.MaxValue);
        }
    }
}
