/*
 * Serialized root configuration. It extends Item with a version, file-action hash code rules,
 * update entries and conflicts. Clone deep-copies the name, kind, version, hash code rules, items,
 * paths and patches through Item's list-cloning helper. Equality and hashing take Item's
 * comparison and add only Version, so two configurations that differ only in updates, conflicts or
 * hash code rules compare equal.
 */
using Talritra.Application;
using Talritra.Extensions;
using Most.Configuration.Model.Conflict;
using Most.Game.Model;
using Most.Game.Model.Raw;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Most.Configuration.Model.UpdatedModifications;

namespace Most.Configuration.Model.Raw
{
    public class Configuration : Item
    {
        [XmlAttribute]
        [DefaultValue(null)]
        public string Version { get; set; }

        /// <summary>
        /// With IsNullable = true, a null list is serialized as an element marked nil rather than
        /// being left out. Updates uses false, so a null Updates list is simply omitted.
        /// </summary>
        [XmlArray(IsNullable = true)]
        [XmlArrayItem("File")]
        public List<FileAction> HashCodeRules { get; set; }

        [XmlArray(IsNullable = false)]
        [XmlArrayItem("Update")]
        public List<Update> Updates { get; set; }

        [XmlArray(IsNullable = true)]
        [XmlArrayItem("Conflict")]
        public List<Conflict.Conflict> Conflicts { get; set; }

        public override object Clone()
        {
            return new Configuration
            {
                Name = Name,
                Kind = Kind,
                Version = Version,
                HashCodeRules = Clone(HashCodeRules),
                Items = Clone(Items),
                Paths = Clone(Paths),
                Patches = Clone(Patches),
            };
        }

        public override bool Equals(object obj)
        {
            Configuration configuration = obj as Configuration;

            if (configuration == null)
            {
                return false;
            }

            return base.Equals(obj) && configuration.Version == Version;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (Version?.GetHashCode() ?? int.MaxValue);
        }
    }
}
