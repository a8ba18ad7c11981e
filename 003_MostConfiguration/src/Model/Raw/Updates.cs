/*
 * Serialized list of update entries that also carries a list of updated modifications as Mod
 * elements. Clone, Equals and GetHashCode work only over the update entries, so the
 * UpdatedModifications list is neither copied nor compared.
 */
using Talritra.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Updates : List<Update>, ICloneable
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem("Mod")]
        public List<UpdatedModifications.UpdatedModification> UpdatedModifications { get; set; }

        public object Clone()
        {
            Updates clone = new Updates();

            foreach (Update update in this)
            {
                clone.Add((Update)update.Clone());
            }

            return clone;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Updates entity = obj as Updates;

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
            // Starts at int.MaxValue and XORs in each update's hash, so order does not matter
            // here, although Equals compares in order. An empty list hashes to int.MaxValue.
            int hashCode = int.MaxValue;

            foreach (Update update in this)
            {
                hashCode ^= update.GetHashCode();
            }

            return hashCode;
        }
    }
}
