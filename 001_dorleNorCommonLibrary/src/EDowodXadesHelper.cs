/*
 * Produces an enveloped XAdES signature over an XML document using a key held on a PKCS#11 token.
 * SignEnveloped configures a SignedXmlPKCS with exclusive canonicalization, ECDSA-SHA256 and one
 * SHA-256 reference, and adds the certificate as KeyInfo. Xades.BuildXadesStructure then adds the
 * XAdES part. Finally the signature is computed through EDowodSignatureProvider and the prefixed
 * Signature element is appended to the document root.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace dorleNor.Common.Library
{
	public static class EDowodXadesHelper
	{
		/// <summary>
		/// Ścieżka do pliku konfiguracyjnego używanego do zdefiniowania parametrów transfomacji algorytmem c14n 
		/// (canonicalization) z komponentu Signature XadesEnvelopingSignature XAdES
		/// </summary>
		public static readonly string ConfigFilePath = Path.Combine(
			Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ds_drivers");

		private static readonly Logger logger = Logger.GetInstance(Config.Instance);

		/// <summary>
		/// Metoda podpisująca dokument używając dostawcy EDowodSignatureProvider
		/// </summary>
		public static XmlDocument SignEnveloped(XmlDocument document, PKCSCertInfo certInfo, string tokenPin,
			PKCSTokenService service, ref string errorDesc, int shaHash = 1,  string xpathToNodeToSign = null)
		{
			try
			{
				// A null path signs the whole document through an empty Uri. Any other value is
				// treated as an element Id and gets a leading '#', so 'data' becomes '#data' while
				// '#data' stays as is.
				if (xpathToNodeToSign == null)
					xpathToNodeToSign = string.Empty;
				else if (!xpathToNodeToSign.StartsWith("#"))
				{
					xpathToNodeToSign = "#" + xpathToNodeToSign;
				}
				string digestMethod = null;
				string signatureMethod = null;
				digestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
				signatureMethod = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";
				// GUID-based Ids give the signature, SignedInfo and reference identifiers that
				// differ on every call.
				SignedXmlPKCS signedXml = new SignedXmlPKCS(document);
				signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString("N");
				signedXml.SignedInfo.Id = "ID-" + Guid.NewGuid().ToString("N");
				signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
				signedXml.SignedInfo.SignatureMethod = signatureMethod;
				Reference reference = new Reference()
				{
					Id = "ID-" + Guid.NewGuid().ToString(),
					Uri = xpathToNodeToSign,
					DigestMethod = digestMethod
				};
				// The enveloped-signature transform drops the Signature element from the digest
				// input, so appending the signature later does not change the digest it covers;
				// C14N then canonicalizes what remains.
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				reference.AddTransform(new XmlDsigC14NTransform());
				signedXml.AddReference(reference);
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.AddClause(new KeyInfoX509Data(certInfo.Certificate));
				signedXml.KeyInfo = keyInfo;
				logger.WriteInfo("Budowanie struktury xades");
				// Runs before ComputeSignature so that whatever it adds to signedXml is in place
				// when the signature is computed.
				Xades.BuildXadesStructure(signedXml, document, digestMethod, certInfo.Certificate,
				out _, reference);
				logger.WriteInfo("Ukończono budowanie struktury xades");
				logger.WriteInfo("Przeliczanie podpisu");
				signedXml.ComputeSignature(new EDowodSignatureProvider(tokenPin, service), certInfo, ref errorDesc);
				logger.WriteInfo("Przeliczono podpis");
				// Failures inside ComputeSignature arrive through errorDesc rather than as
				// exceptions; a non-empty value returns null and leaves the document unsigned.
				if (!string.IsNullOrEmpty(errorDesc))
					return null;
				XmlElement xmlDigitalSignature = signedXml.GetXmlWithPrefix();
				// The signature element is imported into this document and appended as the last
				// child of the root element.
				document.DocumentElement.AppendChild(document.ImportNode((XmlNode)xmlDigitalSignature, true));
				logger.WriteInfo("Wstawiono podpis do dokumentu");
				return document;
			}
			catch (Exception ex)
			{
				// Any exception, including ones from the token, is rethrown as a plain Exception
				// carrying only the original message.
				throw new Exception($"Wystąpił błąd podczas tworzenia podpisu: {ex.Message}.");
			}

		}
	}
}
