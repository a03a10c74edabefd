using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace dorleNor.Common.Library
{
    public static class EDowodXadesHelper
    {
        public static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ds_drivers");

        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Signs the whole document, or only the node given by xpathToNodeToSign, and appends the
        /// signature as the last child of the root element. Returns null when the token reports an
        /// error through errorDesc. Any exception is rethrown as a plain Exception carrying only
        /// the message.
        /// </summary>
        public static XmlDocument SignEnveloped(XmlDocument document, PKCSCertInfo certInfo, string tokenPin, PKCSTokenService service, ref string errorDesc, int shaHash = 1, string xpathToNodeToSign = null)
        {
            try
            {
                // A null target becomes an empty reference URI, which means the whole document. A
                // bare id such as "doc1" becomes "#doc1", and a value that already starts with "#"
                // is kept as it is.
                if (xpathToNodeToSign == null)
                {
                    xpathToNodeToSign = "";
                }
                else if (!xpathToNodeToSign.StartsWith("#"))
                {
                    xpathToNodeToSign = "#" + xpathToNodeToSign;
                }

                string digestMethod, signMethod;
                // The digest and signature URIs are fixed to SHA-256 and ECDSA, so the shaHash
                // argument has no effect on the result.
                digestMethod = @"http://www.w3.org/2001/04/xmlenc#sha256";
                signMethod = @"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";

                var signedXml = new SignedXmlPKCS(document);
                signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString("N");
                signedXml.SignedInfo.Id = "ID-" + Guid.NewGuid().ToString("N");
                signedXml.SignedInfo.CanonicalizationMethod = @"http://www.w3.org/2001/10/xml-exc-c14n#";
                signedXml.SignedInfo.SignatureMethod = signMethod;
                var reference = new System.Security.Cryptography.Xml.Reference
                {
                    Id = "ID-" + Guid.NewGuid().ToString(),
                    Uri = xpathToNodeToSign,
                    DigestMethod = digestMethod
                };
                // The enveloped transform leaves the signature out of the digest. Without it,
                // appending the signature to the same document would change the data that was
                // signed.
                reference.AddTransform(new System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new System.Security.Cryptography.Xml.XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                var keyInfo = new System.Security.Cryptography.Xml.KeyInfo();
                keyInfo.AddClause(new System.Security.Cryptography.Xml.KeyInfoX509Data(certInfo.Certificate));
                signedXml.KeyInfo = keyInfo;

                 // Xades
                logger.WriteInfo("Budowanie struktury xades");
                // The XAdES properties have to be built before ComputeSignature, because
                // SignedInfo must already include the reference to them when it is signed.
                Xades.BuildXadesStructure(signedXml, document, digestMethod, certInfo.Certificate, out _, reference);
                logger.WriteInfo("Ukończono budowanie struktury xades");

                // obliczanie podpisu
                logger.WriteInfo("Przeliczanie podpisu");
                signedXml.ComputeSignature(new EDowodSignatureProvider(tokenPin, service), certInfo, ref errorDesc);
                logger.WriteInfo("Przeliczono podpis");
                // A token failure shows up only in errorDesc, not as an exception, so this check
                // is the only thing that stops an unsigned document from being returned.
                if (!string.IsNullOrEmpty(errorDesc))
                    return null;

                // dopinanie podpisu do dokumentu
                var signature = signedXml.GetXmlWithPrefix();
                // The signature is imported because it belongs to another document, and appending
                // it without the import would throw.
                document.DocumentElement.AppendChild(document.ImportNode(signature, true));
                logger.WriteInfo("Wstawiono podpis do dokumentu");
                return document;
            }
            catch (Exception ex)
            {
                throw new Exception($"Wystąpił błąd podczas tworzenia podpisu: {ex.Message}.");
            }
        }
    }
}
