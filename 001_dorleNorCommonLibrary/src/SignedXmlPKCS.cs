using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// SignedXml dla podpisu kluczem, który nie opuszcza tokena: referencje i SignedInfo liczy SignedXml, a wartość
    /// podpisu daje dostawca podpisu. Elementy XMLDSig mają prefiks "ds". Odnajduje też elementy (SignedProperties)
    /// w obiektach podpisu, zanim podpis trafi do dokumentu.
    /// </summary>
    public class SignedXmlPKCS : SignedXml
    {
        public SignedXmlPKCS(XmlDocument document) : base(document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            var element = base.GetIdElement(document, idValue);
            if (element != null)
            {
                return element;
            }

            foreach (DataObject dataObject in Signature.ObjectList)
            {
                if (dataObject.GetXml().SelectSingleNode($"//*[@Id='{idValue}']") is XmlElement found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Liczy referencje, a skrót SignedInfo (w postaci z prefiksem "ds") podpisuje dostawca; errorDesc to jego wynik (null, gdy podpisano).
        /// </summary>
        internal void ComputeSignature(IPKCSSignatureProvider provider, PKCSCertInfo certInfo, ref string errorDesc)
        {
            errorDesc = null;
            string signatureMethod = SignedInfo.SignatureMethod;
            bool sha1 = signatureMethod.EndsWith("sha1");
            using (var referencesKey = new RSACryptoServiceProvider(1024))
            {
                SigningKey = referencesKey;
                SignedInfo.SignatureMethod = sha1 ? XmlDsigRSASHA1Url : XmlDsigRSASHA256Url;
                ComputeSignature();
            }

            SignedInfo.SignatureMethod = signatureMethod;
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            signedInfo.AppendChild(WithPrefix(signedInfo, SignedInfo.GetXml()));
            var canonicalization = SignedInfo.CanonicalizationMethodObject;
            canonicalization.LoadInput(signedInfo);
            HashAlgorithm hash = sha1 ? (HashAlgorithm)SHA1.Create() : SHA256.Create();
            hash.ComputeHash((Stream)canonicalization.GetOutput(typeof(Stream)));

            byte[] signatureValue = provider.Sign(hash, certInfo, ref errorDesc);
            if (signatureValue != null)
            {
                Signature.SignatureValue = signatureValue;
            }
        }

        public XmlElement GetXmlWithPrefix()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            return WithPrefix(document, GetXml());
        }

        /// <summary>
        /// Kopia węzła w dokumencie target, z prefiksem "ds" dla elementów XMLDSig bez prefiksu.
        /// </summary>
        private static XmlElement WithPrefix(XmlDocument target, XmlElement element)
        {
            var copy = element.NamespaceURI == XmlDsigNamespaceUrl && string.IsNullOrEmpty(element.Prefix)
                ? target.CreateElement("ds", element.LocalName, XmlDsigNamespaceUrl)
                : target.CreateElement(element.Prefix, element.LocalName, element.NamespaceURI);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (!(attribute.Name == "xmlns" && attribute.Value == XmlDsigNamespaceUrl))
                {
                    copy.Attributes.Append((XmlAttribute)target.ImportNode(attribute, true));
                }
            }

            foreach (XmlNode child in element.ChildNodes)
            {
                copy.AppendChild(child is XmlElement childElement ? WithPrefix(target, childElement) : target.ImportNode(child, true));
            }

            return copy;
        }
    }
}
