using System;
using System.Linq;
using System.Xml;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Exception whose message is meant to be shown as is.
    /// </summary>
    public class HandledException : Exception
    {
        public HandledException(string message, Exception innerException) : base(message, innerException) { }

        public HandledException(string message) : base(message) { }
    }


    /// <summary>
    /// SignedXml that resolves a reference ID to the element with the given tag and namespace
    /// that carries that Id.
    /// </summary>
    public class SignedXmlWithId : System.Security.Cryptography.Xml.SignedXml
    {
        private readonly string tagName;
        private readonly string tagNamespace;

        public SignedXmlWithId(XmlDocument xml, string tagName, string tagNamespace)
            : base(xml)
        {
            this.tagName = tagName;
            this.tagNamespace = tagNamespace;
        }

        public SignedXmlWithId(XmlElement xmlElement, string tagName, string tagNamespace)
            : base(xmlElement)
        {
            this.tagName = tagName;
            this.tagNamespace = tagNamespace;
        }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            // The reference resolves to the only element with the given tag whose Id attribute (in
            // any namespace and case) equals id; none or several give null.
            var matches = doc.GetElementsByTagName(tagName, tagNamespace).OfType<XmlElement>()
                .Where(e => e.Attributes.OfType<XmlAttribute>().Any(a => a.LocalName.Equals("Id", StringComparison.OrdinalIgnoreCase) && a.Value == id)).ToList();
            return matches.Count == 1 ? matches[0] : null;
        }
    }

}
