/*
 * Applies one loaded patch to an XML document in place. Engine.Patch resolves each top-level
 * XElement entry of the patch to exactly one element of the document by its XPath and hands that
 * element to Element.Patch. Element.Patch walks the entry's children: nested XElement entries
 * recurse with XPath relative to the current element, XAttribute entries go to Attribute.Patch,
 * and Add and Remove change the element tree. Entries run in patch order, so a later one sees
 * earlier changes, and the first exception stops the run with earlier changes kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talritra;

namespace Most.Patch
{
    static public class Engine
    {
        /// <summary>
        /// Generic XName and value keys
        /// </summary>
        public const string
            PositionName = "Position",
            FirstName = "First",
            BeforeName = "Before",
            AfterName = "After",
            ValueName = "Value",
            FromName = "From",
            ToName = "To",
            UniqueName = "Unique",
            IfExistName = "IfExist";

        static public void Patch(Model.Document document, Model.Patch patch)
        {
            // Elements throws when the patch root has no XElement children, so an empty patch is
            // an error rather than a no-op.
            foreach (XElement pathPart in patch.Elements)
            {
                // The indexer returns null only when the entry has IfExist true and its XPath
                // matches nothing; Element.Patch then skips the whole entry.
                Element.Patch(
                    patch,
                    patch[document.Original, pathPart],
                    pathPart);
            }
        }

        static public class Attribute
        {
            static public void Patch(Model.Patch patch, XElement sourceElement, XElement patchElements)
            {
                foreach (XElement patchAttribute in patchElements.Elements())
                    switch (patch.XCommand(patchAttribute))
                    {
                        case Model.Patch.AddName:
                            Add(patch, sourceElement, patchAttribute);
                            break;
                        case Model.Patch.RemoveName:
                            Remove(patch, sourceElement, patchAttribute);
                            break;
                        case Model.Patch.ReplaceName:
                            Replace(patch, sourceElement, patchAttribute);
                            break;
                    }
            }

            /// <summary>
            /// The name comes from the child's XPath attribute and the value from its Value
            /// attribute, and the indexer throws if either is missing or empty. LINQ to XML throws
            /// if the element already has an attribute of that name.
            /// </summary>
            static private void Add(Model.Patch patch, XElement sourceElement, XElement patchElement)
            {
                string name = patch[patchElement];
                string value = patch[patchElement, ValueName];
                sourceElement.Add(new XAttribute(name, value));
            }

            static private void Remove(Model.Patch patch, XElement sourceElement, XElement patchElement)
            {
                string name = patch[patchElement];
                sourceElement.Attribute(name).Remove();
            }

            /// <summary>
            /// Every occurrence of From in the current value is replaced with To as plain text, not
            /// as a pattern. For example, value "a/b/a" with From "a" and To "c" becomes "c/b/c".
            /// From and To must both be non-empty.
            /// </summary>
            static private void Replace(Model.Patch patch, XElement sourceElement, XElement patchElement)
            {
                string name = patch[patchElement];
                string from = patch[patchElement, FromName];
                string to = patch[patchElement, ToName];

                if (IfExist(patchElement) && (sourceElement.Attribute(name) == null))
                {
                    Logger.Log($"{name} is not exist. Skipped...");
                    return;
                }

                sourceElement.Attribute(name).Value = 
                    sourceElement
                        .Attribute(name).Value
                        .Replace(from, to);
            }

            /// <summary>
            /// bool.TryParse accepts "true" or "false" in any letter case; a missing attribute or
            /// any other text, such as "yes", gives false.
            /// </summary>
            static private bool Value(XElement patchElement, string attributeName)
            {
                return
                    bool.TryParse(patchElement.Attribute(attributeName)?.Value, out bool value)
                        ? value
                        : false;
            }

            static public bool IfExist(XElement patchElement)
            {
                return Value(patchElement, IfExistName);
            }

            static public bool IsUnique(XElement patchElement)
            {
                return Value(patchElement, UniqueName);
            }
        }

        static public class Element
        {
            /// <summary>
            /// A null sourceElement means an IfExist lookup found nothing, so this entry and all of
            /// its children are skipped.
            /// </summary>
            static public void Patch(Model.Patch patch, XElement sourceElement, XElement patchElements)
            {
                if (sourceElement != null)
                    foreach (XElement patchElement in patchElements.Elements())
                        switch (patch.XCommand(patchElement))
                        {
                            case Model.Patch.XElementName:
                                Patch(
                                    patch, 
                                    patch[sourceElement, patchElement], 
                                    patchElement);
                                break;

                            case Model.Patch.XAttributeName:
                                Attribute.Patch(patch, sourceElement, patchElement);
                                break;

                            case Model.Patch.AddName:
                                Add(sourceElement, patchElement);
                                break;

                            case Model.Patch.RemoveName:
                                Remove(patch, sourceElement, patchElement);
                                break;
                        }
            }

            /// <summary>
            /// Position decides where the entry's child nodes go. First puts them at the start of
            /// the element's content, and Before and After insert them as siblings of the element.
            /// A missing or unrecognised value appends them at the end.
            /// </summary>
            static private void Add(XElement sourceElement, XElement patchElement)
            {
                var nodes = patchElement.Nodes();
                switch (patchElement.Attribute(PositionName)?.Value)
                {
                    case FirstName:
                        if (CanAdd(sourceElement, patchElement, nodes))
                            sourceElement.AddFirst(nodes);
                        break;

                    case BeforeName:
                        // For sibling inserts, the Unique check compares against the parent's
                        // children, which is the level the new nodes join.
                        if (CanAdd(sourceElement.Parent, patchElement, nodes))
                            sourceElement.AddBeforeSelf(nodes);
                        break;

                    case AfterName:
                        if (CanAdd(sourceElement.Parent, patchElement, nodes))
                            sourceElement.AddAfterSelf(nodes);
                        break;

                    default:
                        if (CanAdd( sourceElement, patchElement, nodes))
                            sourceElement.Add(nodes);
                        break;
                }
            }

            static private void Remove(Model.Patch patch, XElement sourceElement, XElement patchElement)
            {
                // The target is found by the child's own XPath relative to sourceElement and may
                // match at most one element; null comes back only with IfExist true.
                XElement targetElement = 
                    patch[sourceElement, patchElement];
                targetElement?.Remove();
            }


            /// <summary>
            /// With Unique true, refuses the add when an equal element already exists among the
            /// children. The element compared is the first element of the payload.
            /// Whitespace-sensitive DeepEquals means formatting differences count as different.
            /// </summary>
            static private bool CanAdd(XElement sourceElement, XElement patchElement, IEnumerable<XNode> nodes)
            {
                if (Attribute.IsUnique(patchElement))
                {
                    // A payload with no element gives null, and DeepEquals of an element with null
                    // is false, so such a payload is always added.
                    XElement nextElement = nodes.OfType<XElement>().FirstOrDefault();

                    foreach (var element in sourceElement.Elements())
                        if (XNode.DeepEquals(element, nextElement))
                            return false;
                }

                return true;
            }
        }
    }
}
