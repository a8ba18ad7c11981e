/*
 * Serialized list of per-version release records, each holding a version, an integer Transactions
 * value and release dates per realm. The string indexer looks an entry up by version. Every level
 * (the list, each entry, each release list and each release) supplies its own deep Clone, an
 * in-order element-by-element Equals and an XOR-based hash, so whole trees can be copied and
 * compared. A release also keeps an ExpectedDate that is never serialized and takes no part in
 * equality.
 */
using Talritra.Application;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Configurations : List<Configurations.Configuration>, ICloneable
    {
        public object Clone()
        {
            Configurations another = new Configurations();

            foreach (var item in this)
            {
                another.Add((Configurations.Configuration)item.Clone());
            }

            return another;
        }

        /// <summary>
        /// Returns the first entry whose Version equals the argument, or null if none does; looking
        /// up null matches an entry whose Version is null. This indexer sits beside List's int
        /// indexer, so this[0] picks an entry by position while this["0"] picks one by version.
        /// </summary>
        public Configuration this[string version]
        {
            get { return this.Where((configuration) => configuration.Version == version).FirstOrDefault(); }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Configurations entity = obj as Configurations;

            if (entity == null)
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
            // Starts from int.MaxValue rather than zero, so an empty list hashes to int.MaxValue;
            // each entry is then folded in with XOR.
            int hashCode = int.MaxValue;

            foreach (Configuration item in this)
            {
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }

        public class Release : ICloneable
        {
            [XmlAttribute]
            public string Realm { get; set; }

            /// <summary>
            /// Serialized as the element's text rather than as an attribute.
            /// </summary>
            [XmlText]
            public DateTime ReleaseDate { get; set; }

            /// <summary>
            /// Not read from or written to XML, and ignored by Equals and GetHashCode, although
            /// Clone copies it.
            /// </summary>
            [XmlIgnore]
            public DateTime ExpectedDate { get; set; }

            public object Clone()
            {
                return new Release()
                {
                    Realm = Realm,
                    ReleaseDate = ReleaseDate,
                    ExpectedDate = ExpectedDate,
                };
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                Release entity = obj as Release;

                if (entity == null)
                {
                    return false;
                }

                return entity.Realm == Realm && entity.ReleaseDate.Equals(ReleaseDate);
            }

            public override int GetHashCode()
            {
                return Realm.GetHashCode() ^ ReleaseDate.GetHashCode();
            }
        }

        public class Releases : List<Release>, ICloneable
        {
            public object Clone()
            {
                Releases clone = new Releases();

                foreach (var item in this)
                {
                    clone.Add((Release)item.Clone());
                }

                return clone;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                Releases entity = obj as Releases;

                if (entity == null)
                {
                    return false;
                }

                // Order matters: the same releases in a different order are not equal, even though
                // they hash the same.
                if(Count != entity.Count)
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
                int hashCode = int.MaxValue;
                
                foreach (Release item in this)
                {
                    hashCode ^= item.GetHashCode();
                }

                return hashCode;
            }
        }

        /// <summary>
        /// One version's record, serialized as an element with Version and Transactions as
        /// attributes and the releases as nested Release elements.
        /// </summary>
        public class Configuration : ICloneable
        {
            [XmlAttribute]
            [DefaultValue(null)]
            public string Version { get; set; }

            /// <summary>
            /// An integer attribute, unlike the transaction list used elsewhere. When the attribute
            /// is missing it deserializes as 0.
            /// </summary>
            [XmlAttribute]
            public int Transactions { get; set; }

            [XmlArray(IsNullable = false)]
            [XmlArrayItem("Release")]
            public Releases Releases { get; set; }

            /// <summary>
            /// Builds a fresh Releases list with each release cloned, so the copy shares no Release
            /// objects with the source.
            /// </summary>
            public object Clone()
            {
                Releases releases = new Releases();

                foreach (Release release in Releases)
                {
                    releases.Add((Release)release.Clone());
                }

                return new Configuration
                {
                    Version = Version,
                    Transactions = Transactions,
                    Releases = releases
                };
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                Configuration entity = obj as Configuration;

                if (entity == null)
                {
                    return false;
                }

                // Equal when the version and the Transactions value match and the release lists
                // are equal element by element, in order.
                return
                    entity.Version == Version && 
                    entity.Transactions == Transactions &&
                    Releases.Equals(entity.Releases);
            }

            public override int GetHashCode()
            {
                return
                    (Version?.GetHashCode() ?? int.MaxValue) ^ 
                    Transactions.GetHashCode() ^ 
                    Releases.GetHashCode();
            }
        }
    }
}
