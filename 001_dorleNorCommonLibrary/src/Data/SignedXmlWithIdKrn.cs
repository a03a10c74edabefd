using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace dorleNor.Common.Library.Data
{
  /// <summary>
  /// A SignedXml that also resolves references to elements carrying a WS-Security utility wsu:Id
  /// attribute.
  /// </summary>
  public class SignedXmlWithIdKrn : SignedXml
  {
    //use the base constructors 
    public SignedXmlWithIdKrn(XmlDocument xml)
      : base(xml)
    {
    }

    public SignedXmlWithIdKrn(XmlElement xmlElement)
      : base(xmlElement)
    {
    }

    public override XmlElement GetIdElement(XmlDocument doc, string id)
    {
      if (doc == null)
        return null;
      
      // standard Id
      var ret = base.GetIdElement(doc, id);
      // The base lookup does not match the namespaced wsu:Id attribute. Without this fallback, the
      // "#BodyId-..." reference would not resolve.
      if (ret == null)
      {
        // WSSE Id
        const string wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        var nsManager = new XmlNamespaceManager(doc.NameTable);
        nsManager.AddNamespace("wsu", wsse);

        // Returns the only element whose wsu:Id equals id, or null when none or several do. The id
        // is compared as a value and never becomes part of the query.
        var matches = doc.SelectNodes("//*[@wsu:Id]", nsManager).OfType<XmlElement>().Where(e => e.GetAttribute("Id", wsse) == id).ToList();
        ret = matches.Count == 1 ? matches[0] : null;
      }
      return ret;
    }
  }
}
