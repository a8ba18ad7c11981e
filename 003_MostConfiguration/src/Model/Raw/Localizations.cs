/*
 * Serialized collection of named localization entries with a Version attribute. Each entry holds a
 * name, an author and optional url, movie and preview values, plus its list of per-language
 * Localization records. Find picks an entry by name, and the configuration factory uses it to
 * attach the entry whose name matches the configuration's. Clone, Equals and GetHashCode recurse
 * from the list to each entry to each per-language record, comparing in order and combining hashes
 * with XOR.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Localizations : List<Localizations.Item>, ICloneable
    {
        [XmlAttribute]
        [DefaultValue(null)]
        public string Version { get; set; }

        public object Clone()
        {
            Localizations another = new Localizations { Version = Version };

            foreach (var item in this)
            {
                another.Add((Localizations.Item)item.Clone());
            }

            return another;
        }

        /// <summary>
        /// Returns the first entry whose Name equals the argument under ordinal string comparison,
        /// or null when none does. The null-conditional access means a null entry in the list does
        /// not throw.
        /// </summary>
        public Item Find(string name)
        {
            return this
                .Where((item) => item?.Name == name)
                .FirstOrDefault();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Localizations entity = obj as Localizations;

            if (entity == null)
            {
                return false;
            }

            if (entity.Version != Version)
            {
                return false;
            }

            if (entity.Count != Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(entity[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Seeds the hash with the version's hash, or int.MaxValue when Version is null, then
            // XORs in each entry. Entry order does not affect the result, although Equals compares
            // in order.
            int hashCode = Version?.GetHashCode() ?? int.MaxValue;

            foreach (Item item in this)
            {
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// One named entry. Through IComparable, entries order by Name using culture-sensitive
        /// string comparison, for example when the list is sorted.
        /// </summary>
        public class Item : ICloneable, IComparable<Item>
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            [DefaultValue(null)]
            public string Url { get; set; }

            [XmlAttribute]
            [DefaultValue(null)]
            public string Movie { get; set; }

            [XmlAttribute]
            public string Author { get; set; }

            [XmlAttribute]
            [DefaultValue(null)]
            public string Preview { get; set; }

            [XmlArray(IsNullable = false)]
            [XmlArrayItem("Localization")]
            public List<Localization> Localizations { get; set; }

            /// <summary>
            /// Deep copy: each per-language record is cloned into a new list. The strings
            /// themselves are shared, and strings cannot be changed in place.
            /// </summary>
            public object Clone()
            {
                List<Localization> localizations = new List<Localization>();

                foreach (var localization in Localizations)
                {
                    localizations.Add((Localization)localization.Clone());
                }

                return new Item
                {
                    Name = Name,
                    Url = Url,
                    Movie = Movie,
                    Author = Author,
                    Preview = Preview,
                    Localizations = localizations,
                };
            }

            public int CompareTo(Item item)
            {
                // Uses string.CompareTo, which is culture-sensitive and places any non-null name
                // after null, so comparing against a null item returns 1.
                return Name.CompareTo(item?.Name);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                Item entity = obj as Item;

                if (entity == null)
                {
                    return false;
                }

                // The five scalar fields are checked first. Only when all of them match are the
                // localization lists compared: count first, then element by element in order.
                if (entity.Name != Name)
                {
                    return false;
                }

                if (entity.Url != Url)
                {
                    return false;
                }

                if (entity.Movie != Movie)
                {
                    return false;
                }

                if (entity.Author != Author)
                {
                    return false;
                }

                if(entity.Preview != Preview)
                {
                    return false;
                }

                if(entity.Localizations.Count != Localizations.Count)
                {
                    return false;
                }

                for(int i = 0; i < Localizations.Count; i++)
                {
                    if(!Localizations[i].Equals(entity.Localizations[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            public override int GetHashCode()
            {
                int hashCode = 
                    (Name?.GetHashCode() ?? int.MaxValue) ^
                    (Url?.GetHashCode() ?? int.MaxValue) ^
                    (Movie?.GetHashCode() ?? int.MaxValue) ^
                    (Author?.GetHashCode() ?? int.MaxValue) ^ 
                    (Preview?.GetHashCode() ?? int.MaxValue);

                // A null Localizations list contributes nothing to the hash.
                if(Localizations != null)
                {
                    foreach(Localization item  in Localizations)
                    {
                        hashCode ^= item.GetHashCode();
                    }
                }

                return hashCode;
            }
        }
    }
}
