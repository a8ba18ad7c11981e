/*
 * Wraps one XDocument element of a patch file and gives the engine checked access to it. Its
 * attributes name the target file, encoding and source, and its XElement children are the
 * top-level entries. XCommand limits entry names to five commands. The indexers read a required
 * attribute, by default XPath, and resolve that XPath relative to a source node to exactly one
 * element. They throw on an empty attribute and on zero or several matches, unless IfExist allows
 * a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Talritra;

namespace Most.Patch.Model
{
    public class Patch
    {
        public const string
            SourceName = "Source",
            ClientSourceName = "client",
            FromName = "From",
            ToName = "To",
            EncodingName = "Encoding",
            XElementName = "XElement",
            XAttributeName = "XAttribute",
            XPathName = "XPath",
            AddName = "Add",
            RemoveName = "Remove",
            ReplaceName = "Replace";

        public enum SourceType { Client, Cache }

        public XElement Root { get; set; }
        public string Path { get; set; }

        public SourceType Source
        {
            get
            {
                var sourceAttribute = Root?.Attribute(SourceName);
                // Only a Source value equal to client in any letter case gives Client, so "Client"
                // does. A missing or empty value, or any other value such as "server", gives
                // Cache.
                return (sourceAttribute != null && !string.IsNullOrEmpty(sourceAttribute.Value))
                    ? sourceAttribute.Value.ToLower().CompareTo(ClientSourceName) == 0
                        ? SourceType.Client
                        : SourceType.Cache
                    : SourceType.Cache;
            }
        }

        public string From => (Root?.Attribute(FromName) ?? throw new XElementsNotFound(FromName, Path)).Value;

        public string To => (Root?.Attribute(ToName) ?? throw new XElementsNotFound(ToName, Path)).Value;

        public string Encoding => Encoder.Name.Select(Root?.Attribute(EncodingName)?.Value);

        /// <summary>
        /// Selects the root's direct children named XElement and throws when there are none.
        /// </summary>
        public IEnumerable<XElement> Elements => Root.XPathSelectElements(XElementName) switch
        {
            var result when ((result?.Count() ?? 0) == 0)
                => throw new XElementsNotFound(XElementName, Path),
            var result
                => result
        };

        static public HashSet<string> XCommands = new HashSet<string>()
        { XElementName, XAttributeName, AddName, RemoveName, ReplaceName };
        public string XCommand(XElement element)
        {
            string name = element.Name.LocalName;
            // Names are matched by local name, with letter case counting.
            if (!XCommands.Contains(name))
                throw new UnknownXElement(name, Path);
            return name;
        }

        #region XPath

        public string this[XElement element] => this[element, XPathName];

        public XElement this[XNode sourceElement, XElement patchElement]
        {
            get
            {
                string path = this[patchElement];
                // The XPath is evaluated relative to sourceElement. A match count of 2 or more
                // throws XElementsToMany rather than picking one.
                var targetElements = sourceElement.XPathSelectElements(path);
                int targetCount = targetElements?.Count() ?? 0;
                if (targetCount == 0)
                {
                    // Only a miss can be excused by IfExist; the logged null return makes callers
                    // skip the entry.
                    if (Engine.Attribute.IfExist(patchElement))
                    {
                        Logger.Log($"'{path}' is not exist. Skipped...");
                        return null;
                    }
                    else
                        ThrowXPath(path);
                }

                if (targetCount > 1)
                    ThrowXPathToMany(path, targetCount);

                return targetElements.First();
            }
        }

        public string this[XElement element, string name]
        {
            get
            {
                var xatribute = element?.Attribute(name);
                // A missing attribute and an empty one both throw XElementsNotFound, so an empty
                // XPath or Value never reaches the engine.
                if (xatribute == null)
                    ThrowXPath(element);

                string value = xatribute.Value;
                if (string.IsNullOrEmpty(value))
                    ThrowXPath(element);

                return value;
            }
        }

        #region Errors

        private void ThrowXPath(XElement element) =>
            throw new Most.Patch.XElementsNotFound($"{element?.Name}: {XPathName}", Path);
        private void ThrowXPath(string path) => 
            throw new Most.Patch.XElementsNotFound($"{path}", Path);
        private void ThrowXPathToMany(string path, int count) =>
            throw new Most.Patch.XElementsToMany($"{path}", count, Path);

        #endregion Errors

        #endregion XPath
    }
}
