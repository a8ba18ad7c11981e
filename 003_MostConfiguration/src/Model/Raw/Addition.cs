/*
 * Serialized addition record with three string attributes: the semicolon-separated modification
 * names, From and To. Equality compares all three by string value. The hash combines them with
 * XOR, using int.MaxValue in place of any null field, so equal records hash alike.
 */
using Talritra.Application;
using Talritra.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class Addition : ICloneable
    {
        [XmlAttribute]
        public string Modifications { get; set; }

        [XmlAttribute]
        public string From { get; set; }

        [XmlAttribute]
        public string To { get; set; }

        public virtual object Clone()
        {
            return new Addition()
            {
                Modifications = Modifications,
                From = From,
                To = To
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Addition entity = obj as Addition;

            if (entity == null)
            {
                return false;
            }

            return entity.Modifications == Modifications && entity.From == From && entity.To == To;
        }

        public override int GetHashCode()
        {
            // XOR does not depend on order, so a record with From and To swapped gives the same
            // hash, while Equals still tells the two apart.
            return
                (Modifications?.GetHashCode() ?? int.MaxValue) ^
                (From?.GetHashCode() ?? int.MaxValue) ^
                (To?.GetHashCode() ?? int.MaxValue);
        }
    }
}
