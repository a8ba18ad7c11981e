/*
 * Serialized tree node for a configuration. Each item has a kind, a name, an Enabled string and
 * nested child items, paths and patches, so the XML can nest items to any depth. Cloning, equality
 * and hashing recurse through the children using three generic list helpers, which also give null
 * lists a defined result. Enabled is not used by Clone, Equals or GetHashCode.
 */
using Talritra.Application;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Item : ICloneable
    {
        /// <summary>
        /// AND and OR are the only two kinds; Default is an alias for AND, not a third value.
        /// Because AND is also the XML default, an item without a Kind attribute reads as AND, and
        /// AND is omitted when writing.
        /// </summary>
        public enum FormKind
        {
            AND, OR,
            Default = AND
        }

        [XmlAttribute]
        [DefaultValue(FormKind.AND)]
        public FormKind Kind { get; set; }

        [XmlAttribute]
        [DefaultValue(null)] 
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Enabled { get; set; }

        [XmlArray(IsNullable = false)]
        [XmlArrayItem("Item")]
        public List<Item> Items { get; set; }

        [XmlArray(IsNullable = false)]
        [XmlArrayItem("Path")]
        public List<Path> Paths { get; set; }

        [XmlArray(IsNullable = false)]
        [XmlArrayItem("Patch")]
        public List<Patch> Patches { get; set; }

        public virtual object Clone()
        {
            return new Item()
            {
                Kind = Kind,
                Name = Name,
                Items = Clone(Items),
                Paths = Clone(Paths),
                Patches = Clone(Patches)
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            Item entity = obj as Item;

            if(entity == null)
            {
                return false;
            }

            return
                entity.Kind == Kind &&
                entity.Name == Name &&
                Equals(entity.Items, Items) &&
                Equals(entity.Paths, Paths) &&
                Equals(entity.Patches, Patches);
        }

        public override int GetHashCode()
        {
            return
                Kind.GetHashCode() ^
                (Name?.GetHashCode() ?? int.MaxValue) ^
                GetHashCode(Items) ^
                GetHashCode(Paths) ^
                GetHashCode(Patches);
        }

        protected List<T> Clone<T>(List<T> values) where T : ICloneable 
        {
            if (values == null)
            {
                return null;
            }

            // Each element is cloned and cast back to T, so the copy shares no elements with the
            // source list.
            List<T> objects = new List<T>();

            foreach (T item in values)
            {
                objects.Add((T)item.Clone());
            }

            return objects;
        }

        protected bool Equals<T>(List<T> values1, List<T> values2)
        {
            // Null and empty lists both count as length 0, so a null list equals an empty one.
            // Non-null lists must have equal elements pairwise, in order.
            if((values1?.Count ?? 0) != (values2?.Count ?? 0))
            {
                return false;
            }

            if((values1 != null) && (values2 != null))
            {
                for(int i = 0; i < values1.Count; i++)
                {
                    if(!values1[i].Equals(values2[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected int GetHashCode<T>(List<T> values)
        {
            // A null list and an empty list both hash to int.MaxValue, which keeps hashing
            // consistent with Equals, since Equals treats them as equal.
            int hashCode = int.MaxValue;

            if(values != null)
            {
                foreach(T item in values)
                {
                    hashCode ^= item.GetHashCode();  
                }
            }

            return hashCode;
        }
    }
}
