/*
 * Serialized list of additions that also carries a Version attribute on the list element. Clone
 * copies the version and clones each entry. Equals requires the same version, the same count and
 * pairwise-equal entries in the same order. The hash starts from the version's hash and XORs in
 * each entry.
 */
using Talritra.Application;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Additions : List<Addition>, ICloneable
    {
        [XmlAttribute]
        [DefaultValue(null)]
        public string Version { get; set; }

        public object Clone()
        {
            Additions another = new Additions { Version = Version };

            foreach (Addition addition in this)
            {
                another.Add((Addition)addition.Clone());
            }

            return another;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Additions entity = obj as Additions;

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
            int hashCode = Version?.GetHashCode() ?? int.MaxValue;

            foreach (Addition item in this)
            {
                // XOR cancels in pairs, so two identical entries contribute nothing: [x, x] hashes
                // like an empty list with the same version. Equals still separates those two lists
                // by their count.
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }
    }
}
