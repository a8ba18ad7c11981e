/*
 * One language's HTML text for an update, with the language as an attribute and the HTML as
 * element text. Clone copies both strings into a new object, and equality requires both to match.
 * The hash uses only Language, so equal objects still hash alike, while entries that differ only
 * in HTML collide.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw
{
    public class UpdateLocalization : ICloneable
    {
        [XmlText]
        public string HTML { get; set; }

        [XmlAttribute]
        public string Language { get; set; }

        public object Clone() 
        {
            return new UpdateLocalization() 
            { 
                HTML = HTML,
                Language = Language
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            UpdateLocalization entity = obj as UpdateLocalization;

            if (entity == null)
            {
                return false;
            }

            if (Language != entity.Language || HTML != entity.HTML)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Language?.GetHashCode() ?? int.MaxValue;
        }
    }
}
