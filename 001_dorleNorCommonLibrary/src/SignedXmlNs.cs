using System;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Klasa <c>SignedXmlNs</c> rozszerzająca <c>SignedXml</c>.
    /// Wsparcie dla XPath z namespace - ustawić <c>NamespaceManager</c>, jeżeli nie zdefiniowano domyślnego namespace of the "http://www.w3.org/2000/09/xmldsig#".
    /// </summary>
    public class SignedXmlNs : SignedXml
    {
        private XmlNamespaceManager _namespaceMgr;
        /// <summary>
        /// Name of the attribute that references point to, placed straight into the lookup XPath.
        /// </summary>
        private string _referenceAttributeId = "";

        public SignedXmlNs(XmlDocument document, string referenceAttributeId, XmlNamespaceManager namespaceMgr = null) :
            base(document)
        {
            _referenceAttributeId = referenceAttributeId;
            _namespaceMgr = namespaceMgr;
        }

        //overriding GetIdElement which returns null in the base class
        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement elem = null;
            if (_namespaceMgr != null)
            {
                // idValue is placed between single quotes, so an ID containing a quote makes the
                // XPath invalid.
                elem = document.SelectSingleNode(String.Format("//*[@{0}='{1}']", _referenceAttributeId, idValue), _namespaceMgr) as XmlElement;
            }
            else
            {
                elem = document.SelectSingleNode(String.Format("//*[@{0}='{1}']", _referenceAttributeId, idValue)) as XmlElement;
            }
            if (elem == null)
            {
                // Throws instead of returning null, so a missing reference fails with a readable
                // message instead of a generic verification failure.
                throw new HandledException(String.Format("Brak wskazanego elementu do podpisu o ID: '{0}'.", idValue));
            }
            return elem;
        }
    }
}
