/*
 * Signs XML documents with an enveloped XAdES signature, using a PKCS token service for the
 * private-key step, and checks whether an X.509 certificate has been revoked. SignEnveloped sets
 * up the signed info, reference and key info, lets Xades add its structure, computes the signature
 * through the card and appends it to the root element. CertificateIsValid wraps
 * CertificateVerification and turns either its status or any exception into a message, where null
 * means good. CertificateVerification finds the issuer among certificates listed in settings.xml
 * under ConfigFilePath. It then asks OCSP when both an issuer and an OCSP address are known, and
 * otherwise uses a CRL.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Linq;

namespace dorleNor.Common.Library
{
	/// <summary>
	/// Holds no state beyond the logger and the config path, so its methods can be called
	/// independently.
	/// </summary>
	public static class SmartCardXadesHelper
	{
		/// <summary>
		/// Odwołanie do loggera
		/// </summary>
		static readonly Logger logger = Logger.GetInstance(Config.Instance);

		/// <summary>
		/// Wykonanie podpisu XADES dla dokumentu XML e-recepty.
		/// </summary>
		/// <param name="document">Treść dokumentu.</param>
		/// <param name="certInfo">Informacje o certyfikacie.</param>
		/// <param name="tokenPin">Pin do karty.</param>
		/// <param name="service">Obiekt PKCSTokenService.</param>
		/// <param name="shaHash">Wybór funkcji SHA, domyślnie SHA1.</param>
		/// <param name="xpathToNodeToSign">Xpath do węzła do podpisu. Domyślnie cały dokument.</param>
		/// <returns>Zwraca podpisany dokument XML.</returns>
		public static XmlDocument SignEnveloped(XmlDocument document, PKCSCertInfo certInfo, string tokenPin, PKCSTokenService service, ref string errorDesc, int shaHash = 1, string xpathToNodeToSign = null)
		{
			string referenceHash;
			string signatureHash;
			try
			{
				// The value becomes the Reference Uri: null turns into the empty URI, which covers
				// the whole document, and a bare name such as "Data" becomes "#Data", a
				// same-document id reference, while "#Data" is kept as given.
				if (xpathToNodeToSign == null)
				{
					xpathToNodeToSign = "";
				}
				else if (!xpathToNodeToSign.StartsWith("#"))
				{
					xpathToNodeToSign = "#" + xpathToNodeToSign;
				}

				//Hashe podpisu
				referenceHash = "http://www.w3.org/2000/09/xmldsig#sha1";
				signatureHash = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

				// SHA-1 stays the default: only 256 switches both algorithms, and any other value,
				// for example 384, keeps the SHA-1 pair set above.
				switch (shaHash)
				{
					case 1:
						referenceHash = "http://www.w3.org/2000/09/xmldsig#sha1";
						signatureHash = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

						break;
					case 256:
						referenceHash = "http://www.w3.org/2001/04/xmlenc#sha256";
						signatureHash = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
						break;
				}

				SignedXmlPKCS signedXml = new SignedXmlPKCS(document);

				signedXml.Signature.Id = $"SIG-{Guid.NewGuid():N}";
				signedXml.SignedInfo.Id = $"ID-{Guid.NewGuid():N}";
				signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
				signedXml.SignedInfo.SignatureMethod = signatureHash;


				Reference reference = new Reference
				{
					Id = "ID-" + Guid.NewGuid().ToString(),
					Uri = xpathToNodeToSign,
					DigestMethod = referenceHash
				};
				// The enveloped transform leaves the signature element out of the digest, so
				// appending the signature to the signed document later does not break the
				// reference.
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				reference.AddTransform(new XmlDsigC14NTransform());
				signedXml.AddReference(reference);

				// The RSA public key and the certificate are both embedded, so a verifier can
				// check the signature from the document alone.
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.AddClause(new RSAKeyValue(certInfo.Certificate.GetRSAPublicKey()));
				keyInfo.AddClause(new KeyInfoX509Data(certInfo.Certificate));
				signedXml.KeyInfo = keyInfo;


				logger.WriteInfo("Budowanie struktury xades");
				// Called before ComputeSignature, so whatever it adds to signedXml is in place
				// when the signature is computed.
				Xades.BuildXadesStructure(signedXml, document, referenceHash, certInfo.Certificate, out string propId, reference);
				logger.WriteInfo("Ukończono budowanie struktury xades");
				logger.WriteInfo("Przeliczanie podpisu");
				// Failure here is reported through errorDesc rather than by throwing, which is why
				// the check below follows.
				signedXml.ComputeSignature(new SmartCardSignatureProvider(tokenPin, service), certInfo, ref errorDesc);
				logger.WriteInfo("Przeliczono podpis");

				//Wstaw podpis do dokumentu
				if (!String.IsNullOrEmpty(errorDesc))
				{
					// A non-empty errorDesc returns null and leaves the document unsigned.
					return null;
				}

				XmlElement signature = signedXml.GetXmlWithPrefix();
				// ImportNode gives a copy owned by the target document, which AppendChild needs;
				// the signature becomes the root's last child, and the same document instance is
				// returned.
				document.DocumentElement.AppendChild(document.ImportNode(signature, true));

				logger.WriteInfo("Wstawiono podpis do dokumentu");

				return document;
			}
			catch (Exception ex)
			{
				// Callers receive a plain Exception whose message embeds the original message; the
				// original exception is not attached as its inner exception.
				throw new Exception($"Wystąpił błąd podczas tworzenia podpisu: {ex.Message}.");
			}
		}

		/// <summary>
		/// Sprawdza ważność i dostęp do list CRL / OCSP.
		/// </summary>
		/// <param name="cert">Certyfikat X509Certificate2.</param>
		/// <returns>Zwraca opis problemu lub null, gdy certyfikat jest ważny.</returns>
		public static string CertificateIsValid(X509Certificate2 cert)
		{
			// Null stays the answer for Good; Revoked and Unknown get messages, and exceptions are
			// turned into text, so this method reports problems only through its return value.
			string result = null;
			logger.WriteInfo($"Weryfikacja certyfikatu");
			try
			{
				CertificateStatusTypes certResult = CertificateVerification(cert);
				logger.WriteInfo($"Wynik weryfikacji: {certResult}");

				switch (certResult)
				{
					case CertificateStatusTypes.Revoked:
						result = "Certyfikat został unieważniony.";
						break;
					case CertificateStatusTypes.Unknown:
						result = "Certyfikat nieznany.";
						break;
					case CertificateStatusTypes.Good:
						break;
				}
			}
			catch (Exception ex)
			{
				logger.WriteError($"Błąd podczas weryfikacji certyfikatu: {ex}");

				// An AggregateException's inner message is preferred when present, then the
				// exception's own message, then a generic text.
				if (ex is AggregateException && ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
				{
					result = "Wystąpił problem podczas weryfikacji certyfikatu: " + ex.InnerException.Message + ".";
				}
				else if (!String.IsNullOrEmpty(ex.Message))
				{
					result = "Wystąpił problem podczas weryfikacji certyfikatu: " + ex.Message + ".";
				}
				else
				{
					result = "Wystąpił problem podczas weryfikacji certyfikatu.";
				}
			}

			logger.WriteInfo($"Koniec weryfikacji certyfikatu");

			return result;
		}

		/// <summary>
		/// Weryfikacja certyfikatu
		/// </summary>		
		public static CertificateStatusTypes CertificateVerification(X509Certificate2 certificate)
		{
			// A missing settings file throws, which CertificateIsValid turns into a message.
			string path = Path.Combine(ConfigFilePath, "settings.xml");
			if (!File.Exists(path))
			{
				throw new Exception("Brak pliku konfiguracyjnego: " + path);
			}

			var settings = Utils.Deserialize<Settings>(File.ReadAllText(path));
			// An entry matches only if it parses, its subject equals the checked certificate's
			// issuer, it passes Utils.CheckIsValid and the chain check succeeds; any exception
			// just excludes that entry. ToList runs the filter once, so Count and First below do
			// not repeat its logging.
			var caCertificates = settings.LocalStore.Where(x =>
		   {
			   try
			   {
				   X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(x.X509Certificate));
				   // sprawdza wystawcę
				   if (certificate.IssuerName.Name == cert.SubjectName.Name)
				   {
					   // czy certyfikat jest ważny
					   bool valid = Utils.CheckIsValid(cert, out string _);
					   logger.WriteInfo($"Znaleziono odpowiadający {(valid ? "ważny" : "nieważny")} certyfikat wystawcy: {cert.SubjectName.Name} ({cert.NotBefore} - {cert.NotAfter})");

					   if (valid)
					   {
						   // weryfikuje poprawność certyfikatów
						   if (!CertificateHelper.CheckTrustCertWithoutException(cert, certificate, out string certChainError,
							   X509VerificationFlags.NoFlag))
						   {
							   logger.WriteInfo($"Negatywna weryfikacja łańcucha certyfikacji: {certChainError}");
							   return false;
						   }
						   else
						   {
							   return true;
						   }
					   }
				   }

				   return false;
			   }
			   catch (Exception)
			   {
				   return false;
			   }
		   }).ToList();

			// More than one match is treated as ambiguous and throws; no match leaves
			// parentCertificate null, which rules out OCSP below.
			if (caCertificates.Count() > 1)
			{
				throw new Exception($"Nie można jednoznacznie zidentyfikować zaufanego certyfikatu");
			}

			X509Certificate2 parentCertificate = null;

			if (caCertificates.AnyLazy())
			{
				var caCertificate = caCertificates.First();
				logger.WriteInfo($"Certyfikat nadrzędny: {Environment.NewLine}{caCertificate.X509Certificate}");

				parentCertificate = new X509Certificate2(Convert.FromBase64String(caCertificate.X509Certificate));
			}

			string ocspUri = null, crlUri = null;

			certificate.GetOCSPAndCRL(ref ocspUri, ref crlUri);
			logger.WriteInfo($"Znalezione adresy z certyfikatu własnego: OCSP: {ocspUri} / CRL: {crlUri}");

			// certyfikat własny nie zawiera adresu usługi OCSP - istnieje możliwość że certyfikat nadrzędny zawiera takie informacje
			if (parentCertificate != null && String.IsNullOrEmpty(ocspUri))
			{
				// The parent is read only when the certificate itself gives no OCSP address, using
				// the same ref variables.
				parentCertificate.GetOCSPAndCRL(ref ocspUri, ref crlUri);
				logger.WriteInfo($"Znalezione adresy z certyfikatu nadrzędnego: OCSP: {ocspUri} / CRL: {crlUri}");
			}

			CertificateStatusTypes byResult = CertificateStatusTypes.Unknown;

			logger.WriteInfo($"Adres usługi OCSP: {ocspUri}");
			logger.WriteInfo($"Adres usługi CRL: {crlUri}");

			// OCSP needs the issuer certificate; otherwise a CRL address is used, even when no
			// issuer was found, in which case the issuer is passed as null; with neither, the
			// method throws.
			if (parentCertificate != null && !String.IsNullOrEmpty(ocspUri))
			{
				logger.WriteInfo("Weryfikacja certyfikatu poprzez OCSP");
				byResult = BouncyCastleHelper.CheckWithOcsp(BouncyCastleHelper.ConvertToBouncyCastleCertificate(certificate),
				   BouncyCastleHelper.ConvertToBouncyCastleCertificate(parentCertificate), ocspUri);
			}
			else if (!String.IsNullOrEmpty(crlUri))
			{
				logger.WriteInfo("Weryfikacja certyfikatu poprzez CRL");
				// The serial number string is converted from hex into the bytes to look up in the
				// CRL.
				byResult = BouncyCastleHelper.CheckWithCrl(Extenions.HexToByteArray(certificate.GetSerialNumberString()), crlUri,
				   parentCertificate == null ? null : BouncyCastleHelper.ConvertToBouncyCastleCertificate(parentCertificate));
			}
			else
			{
				throw new Exception("Brak adresu z listą CRL oraz usługą OCSP");
			}

			return byResult;
		}

		/// <summary>
		/// Computed once, from the folder of the executing assembly plus "ds_drivers"; being a
		/// static field, it is set before any method of the class uses it.
		/// </summary>
		public static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ds_drivers");
	}
}
