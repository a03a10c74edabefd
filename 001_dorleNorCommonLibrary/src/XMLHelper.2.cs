using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace dorleNor.Common.Library
{
    internal static class XMLHelper
    {
        public static XmlElement CreateNode(XmlDocument document, string nodeName, string ns, XmlElement rootNode, string prefix = null)
        {
            XmlElement node;
            // A prefix is used only when a namespace is also given. A prefix without a namespace
            // is ignored.
            if (ns != null && prefix != null)
            {
                node = document.CreateElement(prefix, nodeName, ns);
            }
            else if (ns != null)
            {
                node = document.CreateElement(nodeName, ns);
            }
            else
            {
                node = document.CreateElement(nodeName);
            }
            rootNode.AppendChild(node);
            return node;
        }

        public static XmlElement CreateNodeText(XmlDocument document, string nodeName, string text, string nameSpace, XmlElement rootNode, string prefix = null)
        {
            XmlElement node = CreateNode(document, nodeName, nameSpace, rootNode, prefix);
            node.InnerText = text;
            return node;
        }

        /// <summary>
        /// Depth-first search that returns the first element, in document order, whose attribute
        /// equals the value exactly. The comparison is case-sensitive. Returns null when nothing
        /// matches.
        /// </summary>
        public static XmlElement SearchNodeWithAttribute(XmlNodeList nodeList, string attrName, string value)
        {
            if (nodeList.Count == 0)
                return null;
            foreach (XmlNode node in nodeList)
            {
                var xmlElement = SearchNodeWithAttribute(node, attrName, value);
                if (xmlElement != null)
                    return xmlElement;
            }
            return null;
        }

        private static XmlElement SearchNodeWithAttribute(XmlNode node, string attrName, string value)
        {
            var attr = GetAttributeValueOrNull(node, attrName);
            if (attr != null && attr.Equals(value))
                return node as XmlElement;
            return SearchNodeWithAttribute(node.ChildNodes, attrName, value);
        }

        private static string GetAttributeValueOrNull(XmlNode node, string attrName)
        {
            var attributeCollection = node.Attributes;
            if (attributeCollection != null)
            {
                var attribute = attributeCollection[attrName];
                if (attribute != null)
                    return attribute.Value;
            }
            return null;
        }


        /// <summary>
        /// Checks only the direct child elements. Text and comment nodes are skipped.
        /// </summary>
        public static List<XmlElement> SearchWith(XmlElement rootNode, Predicate<XmlElement> predicate)
        {
            var result = new List<XmlElement>();
            foreach (var node in rootNode.ChildNodes)
            {
                if (node is XmlElement)
                {
                    var el = node as XmlElement;
                    if (predicate.Invoke(el))
                        result.Add(el);
                }
            }

            return result;
        }

        /// <summary>
        /// Walks a path of local names separated by "/", such as "a/b/c", one level per segment,
        /// and gathers every match at the last level. Namespaces are ignored. A trailing "/" leaves
        /// an empty segment, which returns nothing.
        /// </summary>
        public static List<XmlElement> SearchNodesIn(XmlElement rootNode, string path)
        {
            var result = new List<XmlElement>();
            if (string.IsNullOrEmpty(path))
                return result;
            if (!path.Contains("/"))
            {
                return SearchWith(rootNode, n => path.Equals(n.LocalName));
            }
            var nextPath = path.Split(
                new[] { '/' }, StringSplitOptions.None)[0];
            var nextNodes = SearchWith(rootNode, n => nextPath.Equals(n.LocalName));
            if (nextNodes.Count == 0)
                return result;
            foreach (var nextNode in nextNodes)
            {
                // nextPath.Length + 1 also skips the separator. For "a/b/c" the next call gets
                // "b/c".
                result.AddRange(SearchNodesIn(nextNode, path.Substring(nextPath.Length + 1)));
            }
            return result;
        }


        public static string AddXmlDeclaration(string xml)
        {
            var declaration = "<?xml version=\"1.0\"";
            // A null or empty string is returned unchanged. Any string that already starts with a
            // version 1.0 declaration is also left as it is, whatever encoding it names.
            if (!string.IsNullOrEmpty(xml) && !xml.StartsWith(declaration))
            {
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml;
            }
            else
            {
                return xml;
            }
        }
    }
}
