using System;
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
    /// SignedXml that resolves every reference ID to the first element with the given tag and
    /// namespace.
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
            // The id is ignored: every reference resolves to the same element. When no element
            // matches, indexing returns null and the cast keeps it null.
            return (XmlElement)doc.GetElementsByTagName(tagName, tagNamespace)[0];
        }
    }

}
