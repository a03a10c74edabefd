/*
 * Small XML DOM helpers used when building and reading signature trees. They create child elements
 * with an optional namespace and prefix, run a depth-first search for the first element with a
 * given attribute value, and filter direct children. They also follow a slash-separated path of
 * local names and prefix an XML declaration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace dorleNor.Common.Library
{
	internal static class XMLHelper
	{
		/// <summary>
		/// The prefix is used only together with a namespace; without a namespace the element gets
		/// a plain name. The new element is always appended as the last child of rootNode.
		/// </summary>
		public static XmlElement CreateNode(XmlDocument document, string nodeName,
			string ns, XmlElement rootNode, string prefix = null)
		{
			XmlElement node;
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

		public static XmlElement CreateNodeText(XmlDocument document, string nodeName, string text,
			string nameSpace, XmlElement rootNode, string prefix = null)
		{
			XmlElement node = CreateNode(document, nodeName, nameSpace, rootNode, prefix);
			node.InnerText = text;
			return node;
		}

		/// <summary>
		/// Pierwszy spotkany w drzewie pod-węzeł o wskazaną wartość atrybutu lub null gdy nie ma elementu (nie ma doc, nie ma atrybutu, ...) 
		/// </summary>
		public static XmlElement SearchNodeWithAttribute(XmlNodeList nodeList,
			string attrName, string value)
		{
			// Each node is checked before its descendants and siblings are tried in order, so the
			// first match in a pre-order walk wins.
			if (nodeList.Count == 0)
				return null;
			foreach (var item in nodeList)
			{
				XmlElement result = SearchNodeWithAttribute((XmlNode)item, attrName, value);
				if (result != null)
					return result;
			}
			return null;
		}

		/// <summary>
		/// Pierwszy spotkany w drzewie pod-węzeł o wskazaną wartość atrybutu lub null gdy nie ma elementu (event poziomu node)
		/// </summary>
		private static XmlElement SearchNodeWithAttribute(XmlNode node,
			string attrName, string value)
		{
			// Nodes without attributes, such as text nodes, are only descended into; the value
			// comparison is exact and case-sensitive.
			string attrValue = GetAttributeValueOrNull(node, attrName);
			if (attrValue != null && attrValue.Equals(value))
				return node as XmlElement;
			return SearchNodeWithAttribute(node.ChildNodes, attrName, value);
		}

		private static string GetAttributeValueOrNull(XmlNode node, string attrName)
		{
			XmlAttributeCollection attributes = node.Attributes;
			if (attributes != null)
			{
				XmlAttribute attr = attributes[attrName];
				if (attr != null)
					return attr.Value;
			}
			return null;
		}

		/// <summary>
		/// Zwraca listę elementów, których nazwy odpowiadają nazwie węła znajdujących się bezpośrednio 
		/// pod przekazanym w wywołąniu elementem drzewa XML, które spełniają predykat (filtr)
		/// </summary>
		public static List<XmlElement> SearchWith(XmlElement rootNode, Predicate<XmlElement> predicate)
		{
			// Only direct element children are tested; text, comments and deeper descendants are
			// skipped.
			List<XmlElement> result = new List<XmlElement>();
			foreach (var node in rootNode.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement child = node as XmlElement;
					if (predicate.Invoke(child))
						result.Add(child);
				}
			}
			return result;
		}

		/// <summary>
		/// Zwraca listę elementów, których nazwy odpowiadają nazwie węła znajdujących się w ścieżce path za 
		/// przekazanym w wywołąniu elementem drzewa XML
		/// </summary>
		public static List<XmlElement> SearchNodesIn(XmlElement rootNode, string path)
		{
			List<XmlElement> result = new List<XmlElement>();

			// Segments are matched against LocalName, so namespace prefixes play no part.
			if (string.IsNullOrEmpty(path))
				return result;

			if (!path.Contains("/"))
			{
				return SearchWith(rootNode, (XmlElement n) => path.Equals(n.LocalName));
			}

			// The first segment selects matching children and the rest of the path is searched
			// under each of them. For 'a/b/c' the result is every 'c' under any 'b' under any 'a'
			// directly below rootNode, in document order. A trailing slash leaves an empty
			// remainder and yields nothing.
			string token = path.Split('/')[0];
			List<XmlElement> nodes = SearchWith(rootNode, (XmlElement n) => token.Equals(n.LocalName));
			if (nodes.Count == 0)
				return result;

			foreach (XmlElement node in nodes)
				result.AddRange(SearchNodesIn(node, path.Substring(token.Length + 1)));

			return result;
		}

		public static string AddXmlDeclaration(string xml)
		{
			string declaration = "<?xml version=\"1.0\"";
			// Any non-empty string not starting with the version 1.0 declaration gets a UTF-8
			// declaration prepended; null or empty input is returned unchanged.
			if (!string.IsNullOrEmpty(xml) && !xml.StartsWith(declaration))
				return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml;

			return xml;
		}
	}
}
