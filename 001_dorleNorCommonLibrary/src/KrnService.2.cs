using dorleNor.Common.Library.Data;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace dorleNor.Common.Library
{
  /// <summary>
  ///   Klasa obsługuje tworzenie koperty SOAP dla wywołania usług eKRN.
  /// </summary>
  internal class KrnService
  {
    /// <summary>
    /// Passed to ReadCertificate only; the signature algorithms below are fixed to SHA-1
    /// independently.
    /// </summary>
    private const int SHA_HASH = 1; //SHA1

    private static readonly Logger logger = Logger.GetInstance(Config.Instance);

    /// <summary>
    ///   Utworzenie wiadomości SOAP do eKRN.
    /// </summary>
    /// <param name="document">Przygotowany dokument XML</param>
    /// <param name="certBase64">Kodowany base64 bufor certyfikatu kwalifikowanego (zawierający parę kluczy kryptograficznych i certyfikat).</param>
    /// <param name="password">Hasło do pliku certyfikatu.</param>
    /// <param name="errorDesc">Ewentualny opis błędu.</param>
    /// <param name="soapResult">Kompletna wiadomość do wysłania do eKRN</param>
    /// <returns>True jeżeli udało się podpisać dane</returns>
    public static bool SoapEnvelope(string document, string certBase64, string password, out string errorDesc,
      out string soapResult)
    {
      errorDesc = soapResult = null;
      try
      {
        logger.WriteInfo("Wczytywanie certyfikatu TLS");
        // Returns false with errorDesc set by ReadCertificate when the certificate cannot be
        // loaded.
        var certificate = CertificateHelper.ReadCertificate(Convert.FromBase64String(certBase64), password, ref errorDesc, true, true, SHA_HASH);
        if (certificate == null)
        {
          return false;
        }

        logger.WriteInfo("Zakończenie wczytywania certyfikatów");

        //data i czas w formacie UTC
        var utcDate = DateTime.UtcNow;

        const string SOAP_PREFIX = "soap";
        // All element Ids share one fresh GUID, so the Ids are unique within one message and
        // differ between calls.
        var uuid = Guid.NewGuid().ToString();
        var folderId = "BodyId-" + uuid;
        var folder2Id = "AssId-" + uuid;
        var signature1Id = "SigId-" + uuid;
        var securityId = "KeyId-" + uuid;
        var str1Id = "STRId-" + uuid;
        var cert1Id = "CertId-" + uuid;
        var str2Id = "STRSAMLId-" + uuid;

        // Only an RSA key is used here. A certificate without one makes the first ComputeSignature
        // throw, and the method returns false.
        var privateKey = certificate.GetRSAPrivateKey();
        var cert = Convert.ToBase64String(certificate.GetRawCertData());

        #region Tworzenie koperty Body

        var signedInfoBody = new StringBuilder();

        // The document must start with '<' and a prefix, as in "<ns2:ZapisEpizodowRequest", which
        // gives prefix "ns2". Without a prefix, IndexOf returns -1, Substring gets length -2 and
        // throws.
        var prefix = document.Substring(1, document.IndexOf(":ZapisEpizodowRequest", StringComparison.Ordinal) - 1);
        logger.WriteInfo("Odnaleziono prefix do ZapisEpizodowRequest: " + prefix);

        // The epizody namespace is declared on the Envelope so the later InclusiveNamespaces lists
        // can name the prefix.
        signedInfoBody.Append("<" + SOAP_PREFIX + ":Envelope xmlns:" + prefix + "=\"http://pib.nio.pl/uslugi/epizody\" xmlns:" + SOAP_PREFIX +
                              "=\"http://schemas.xmlsoap.org/soap/envelope/\">");
        signedInfoBody.Append("<" + SOAP_PREFIX + ":Header></" + SOAP_PREFIX + ":Header>");    //pusty nagłówek w obwiedni SOAP
        signedInfoBody.AppendLine("<" + SOAP_PREFIX + ":Body wsu:Id=\"" + folderId + "\" xmlns:wsu=\"http://docs.oasis-open" +
                              ".org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
        // Removes the namespace declaration only when it matches this exact text: one leading
        // space and double quotes. Any other spelling leaves it in place.
        signedInfoBody.AppendLine(document.Replace(" xmlns:" + prefix + "=\"http://pib.nio.pl/uslugi/epizody\"", string.Empty));
        signedInfoBody.Append("</" + SOAP_PREFIX + ":Body>");
        signedInfoBody.Append("</" + SOAP_PREFIX + ":Envelope>");

        var tempBodyDocument = signedInfoBody.ToString();

        // Whitespace is preserved, including the AppendLine newlines, because the body digest must
        // match the exact text sent. The result is built from this same builder.
        var xmlDocumentBody = new XmlDocument
        {
          PreserveWhitespace = true
        };

        xmlDocumentBody.LoadXml(tempBodyDocument);

        var signedXmlBody = new SignedXmlWithIdKrn(xmlDocumentBody);

        signedXmlBody.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        signedXmlBody.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        signedXmlBody.SigningKey = privateKey;

        var referenceBody = new Reference
        {
          Uri = "#" + folderId,
          DigestMethod = SignedXml.XmlDsigSHA1Url
        };
        referenceBody.AddTransform(new XmlDsigExcC14NTransform(prefix));

        signedXmlBody.AddReference(referenceBody);
        // The body signature is computed only to obtain its digest. It is never inserted as an
        // element.
        signedXmlBody.ComputeSignature();

        var xmlDigitalSignatureBody = signedXmlBody.GetXml();

        // FirstChild is SignedInfo and its LastChild is the Reference. The Reference's only text
        // is the DigestValue.
        var signedDigestBody = xmlDigitalSignatureBody.FirstChild.LastChild.InnerText;
        logger.WriteInfo("Przeliczono podpis koperty");

        #endregion

        #region Obliczenie asercji

        var sb = new StringBuilder();
        // The same UTC instant is used for IssueInstant, NotBefore and AuthnInstant. 'Z' is
        // written literally, which is correct only because utcDate is UTC.
        sb.Append(string.Format(
          "<saml2:Assertion ID=\"{0}\" IssueInstant=\"{1:yyyy-MM-ddTHH:mm:ss.fffZ}\" Version=\"2.0\" xsi:type=\"saml2:AssertionType\" " +
          "xmlns:saml2=\"urn:oasis:names:tc:SAML:2.0:assertion\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">", folder2Id, utcDate));
        sb.Append("<saml2:Issuer/>");
        sb.Append("<saml2:Subject>");
        sb.Append("<saml2:NameID Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified\"/>");
        sb.Append("<saml2:SubjectConfirmation Method=\"urn:oasis:names:tc:SAML:2.0:cm:sender-vouches\"/>");
        sb.Append("</saml2:Subject>");
        // The assertion is valid for 5 minutes. For example, a message issued at 10:00:00.000Z
        // expires at 10:05:00.000Z.
        sb.Append(string.Format(
          "<saml2:Conditions NotBefore=\"{0:yyyy-MM-ddTHH:mm:ss.fffZ}\" NotOnOrAfter=\"{1:yyyy-MM-ddTHH:mm:ss.fffZ}\"/>",
          utcDate, utcDate.AddMinutes(5)));
        sb.Append(string.Format("<saml2:AuthnStatement AuthnInstant=\"{0:yyyy-MM-ddTHH:mm:ss.fffZ}\">", utcDate));
        sb.Append("<saml2:AuthnContext>");
        sb.Append("<saml2:AuthnContextClassRef>urn:oasis:names:tc:SAML:2.0:ac:classes:Password</saml2:AuthnContextClassRef>");
        sb.Append("</saml2:AuthnContext>");
        sb.Append("</saml2:AuthnStatement>");
        sb.Append("</saml2:Assertion>");
        var assertionTemp = sb.ToString();

        var assertionDoc = new XmlDocument
        {
          PreserveWhitespace = false
        };
        assertionDoc.LoadXml(assertionTemp);

        var signedXmlAssertion = new SignedXmlWithIdKrn(assertionDoc);
        signedXmlAssertion.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        signedXmlAssertion.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        signedXmlAssertion.SigningKey = privateKey;

        var referenceAssertion = new Reference
        {
          Uri = "#" + folder2Id,
          DigestMethod = SignedXml.XmlDsigSHA1Url
        };

        // The digest is taken while the assertion has no signature. The enveloped transform lets a
        // verifier reproduce it after the signature is inserted.
        referenceAssertion.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        referenceAssertion.AddTransform(new XmlDsigExcC14NTransform());

        signedXmlAssertion.AddReference(referenceAssertion);

        signedXmlAssertion.ComputeSignature();

        var xmlDigitalSignatureAssertion = signedXmlAssertion.GetXml();

        var signedDigestAssertion = xmlDigitalSignatureAssertion.FirstChild.LastChild.InnerText;
        logger.WriteInfo("Przeliczono podpis asercji");

        #endregion

        #region Tworzenie Info asercji

        // This SignedInfo text must be identical to the one written in sb3. The signature below
        // covers this copy, not the one sent.
        var sb2 = new StringBuilder();
        sb2.Append("<ds:SignedInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
        sb2.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb2.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
        sb2.Append("<ds:Reference URI=\"#" + folder2Id + "\">");
        sb2.Append("<ds:Transforms>");
        sb2.Append("<ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>");
        sb2.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb2.Append("</ds:Transforms>");
        sb2.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb2.Append("<ds:DigestValue>" + signedDigestAssertion + "</ds:DigestValue>");
        sb2.Append("</ds:Reference>");
        sb2.Append("</ds:SignedInfo>");

        var signedInfoAssertion = sb2.ToString();

        var xmlDocumentSignedInfoAssertion = new XmlDocument
        {
          PreserveWhitespace = false
        };
        xmlDocumentSignedInfoAssertion.LoadXml(signedInfoAssertion);

        var signedXmlSignInfo = new SignedXmlWithIdKrn(xmlDocumentSignedInfoAssertion);
        signedXmlSignInfo.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        signedXmlSignInfo.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        signedXmlSignInfo.SigningKey = privateKey;

        var referenceSignInfo = new Reference
        {
          Uri = string.Empty,
          DigestMethod = SignedXml.XmlDsigSHA1Url
        };
        // An empty URI with exclusive C14N digests the whole canonical SignedInfo. That digest is
        // exactly what RSA-SHA1 signs.
        referenceSignInfo.AddTransform(new XmlDsigExcC14NTransform());

        signedXmlSignInfo.AddReference(referenceSignInfo);

        signedXmlSignInfo.ComputeSignature();

        var xmlDigitalSignatureSignInfo = signedXmlSignInfo.GetXml();
        var digest = xmlDigitalSignatureSignInfo.FirstChild.LastChild.InnerText;

        var signatureRsa = Convert.FromBase64String(digest);

        // Signing the SHA-1 digest with PKCS#1 v1.5 gives the rsa-sha1 SignatureValue declared in
        // SignedInfo.
        var sign = Convert.ToBase64String(privateKey.SignHash(signatureRsa, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

        #endregion Tworzenie Info asercji

        #region Tworzenie sygnatury asercji

        var sb3 = new StringBuilder();
        //Tworzenie
        sb3.Append("<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
        sb3.Append("<ds:SignedInfo>");
        sb3.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb3.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
        sb3.Append("<ds:Reference URI=\"#" + folder2Id + "\">");
        sb3.Append("<ds:Transforms>");
        sb3.Append("<ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>");
        sb3.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb3.Append("</ds:Transforms>");
        sb3.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb3.Append("<ds:DigestValue>" + signedDigestAssertion + "</ds:DigestValue>");
        sb3.Append("</ds:Reference>");
        sb3.Append("</ds:SignedInfo>");
        sb3.Append("<ds:SignatureValue>" + sign + "</ds:SignatureValue>");
        sb3.Append("<ds:KeyInfo>");
        sb3.Append("<ds:X509Data>");
        sb3.Append("<ds:X509Certificate>" + cert + "</ds:X509Certificate>");
        sb3.Append("</ds:X509Data>");
        sb3.Append("</ds:KeyInfo>");
        sb3.Append("</ds:Signature>");

        var signatureForAssertion = sb3.ToString();

        // The signature goes right after Issuer and before Subject, the element order SAML 2.0
        // requires.
        var index = assertionTemp.IndexOf("<saml2:Subject>");
        var signedAssertion = assertionTemp.Insert(index, signatureForAssertion);

        var xmlDocumentAssertionWithSign = new XmlDocument
        {
          PreserveWhitespace = false
        };
        xmlDocumentAssertionWithSign.LoadXml(signedAssertion);
        logger.WriteInfo("Wstawiono wartość asercji");

        #endregion Tworzene sygnaury asercji

        #region Tworzenie secured info

        var signedXmlAssertion2 = new SignedXmlWithIdKrn(xmlDocumentAssertionWithSign);
        signedXmlAssertion2.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        signedXmlAssertion2.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        signedXmlAssertion2.SigningKey = privateKey;

        var referenceAssertion2 = new Reference
        {
          Uri = string.Empty,
          DigestMethod = SignedXml.XmlDsigSHA1Url
        };

        // The digest of this reference is taken from the signed assertion through StrTransformKrn.
        // It is reused under the str2Id reference.
        referenceAssertion2.AddTransform(new StrTransformKrn());
        signedXmlAssertion2.AddReference(referenceAssertion2);

        signedXmlAssertion2.ComputeSignature();
        logger.WriteInfo("Przeliczono ponownie podpis asercji");

        var xmlDigitalSignatureAssertion2 = signedXmlAssertion2.GetXml();

        var signedDigestAssertion2 = xmlDigitalSignatureAssertion2.FirstChild.LastChild.InnerText;

        var sb4 = new StringBuilder();
        // Declaring these namespaces here puts the ones named in the inclusive prefix lists into
        // scope, the same as inside the final envelope. The wsse prefix is needed by
        // TransformationParameters.
        sb4.Append("<ds:SignedInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:" + prefix + "=\"http://pib.nio.pl/uslugi/epizody\" " +
                   "xmlns:" + SOAP_PREFIX + "=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsse=\"http://docs.oasis-open" +
                   ".org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
        sb4.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
        sb4.Append("<ec:InclusiveNamespaces PrefixList=\"" + prefix + " " + SOAP_PREFIX + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb4.Append("</ds:CanonicalizationMethod>");
        sb4.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
        sb4.Append("<ds:Reference URI=\"#" + folderId + "\">");
        sb4.Append("<ds:Transforms>");
        sb4.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
        sb4.Append("<ec:InclusiveNamespaces PrefixList=\"" + prefix + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb4.Append("</ds:Transform>");
        sb4.Append("</ds:Transforms>");
        sb4.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb4.Append("<ds:DigestValue>" + signedDigestBody + "</ds:DigestValue>");
        sb4.Append("</ds:Reference>");
        sb4.Append("<ds:Reference URI=\"#" + str2Id + "\">");
        sb4.Append("<ds:Transforms>");
        sb4.Append("<ds:Transform Algorithm=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#STR-Transform\">");
        sb4.Append("<wsse:TransformationParameters>");
        sb4.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb4.Append("</wsse:TransformationParameters>");
        sb4.Append("</ds:Transform>");
        sb4.Append("</ds:Transforms>");
        sb4.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb4.Append("<ds:DigestValue>" + signedDigestAssertion2 + "</ds:DigestValue>");
        sb4.Append("</ds:Reference>");
        sb4.Append("</ds:SignedInfo>");

        var securedSignedInfo = sb4.ToString();

        var securedSignedInfoDocument = new XmlDocument
        {
          PreserveWhitespace = false
        };
        securedSignedInfoDocument.LoadXml(securedSignedInfo);

        var securedSignedInfoDocument2 = new SignedXmlWithIdKrn(securedSignedInfoDocument);
        securedSignedInfoDocument2.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        securedSignedInfoDocument2.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        securedSignedInfoDocument2.SigningKey = privateKey;
        ((XmlDsigExcC14NTransform)securedSignedInfoDocument2.SignedInfo.CanonicalizationMethodObject).InclusiveNamespacesPrefixList = (prefix + " " + SOAP_PREFIX);
        var securedSignedInfoReference = new Reference
        {
          Uri = string.Empty,
          DigestMethod = SignedXml.XmlDsigSHA1Url
        };
        securedSignedInfoReference.AddTransform(new XmlDsigExcC14NTransform(prefix + " " + SOAP_PREFIX));

        securedSignedInfoDocument2.AddReference(securedSignedInfoReference);
        securedSignedInfoDocument2.ComputeSignature();
        logger.WriteInfo("Przeliczono podpis SecuritySignedInfo");

        var xmlDigitalSignatureSignedInfo = securedSignedInfoDocument2.GetXml();

        var digestSecuritySignInfo = xmlDigitalSignatureSignedInfo.FirstChild.LastChild.InnerText;

        var signatureRsa2 = Convert.FromBase64String(digestSecuritySignInfo);

        // Same scheme as the assertion: the SHA-1 digest of canonical SignedInfo is signed with
        // PKCS#1 v1.5.
        var sign2 = Convert.ToBase64String(privateKey.SignHash(signatureRsa2, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

        #endregion

        #region Tworzenie security

        var sb5 = new StringBuilder();
        // Security
        var param1 = " xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" " +
                     "xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\"";
        var param2 =
          "EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" " +
          "ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\"";
        sb5.Append("<wsse:Security" + param1 + ">");
        sb5.Append("<wsse:BinarySecurityToken " + param2 + " wsu:Id=\"" + cert1Id + "\">" + cert + "</wsse:BinarySecurityToken>");
        //tu wstawimy asercję.
        sb5.Append(signedAssertion);

        sb5.Append("<wsse:SecurityTokenReference wsse11:TokenType=\"http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2" +
                   ".0\" wsu:Id=\"" + str2Id +
                   "\" xmlns:wsse11=\"http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd\">");
        sb5.Append(
          "<wsse:KeyIdentifier ValueType=\"http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLID\">" + folder2Id + "</wsse:KeyIdentifier>");
        sb5.Append("</wsse:SecurityTokenReference>");
        sb5.Append("<ds:Signature Id=\"" + signature1Id + "\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
        // This SignedInfo must repeat sb4 exactly. SignatureValue sign2 was computed over the sb4
        // copy.
        sb5.Append("<ds:SignedInfo>");
        sb5.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
        sb5.Append("<ec:InclusiveNamespaces PrefixList=\"" + prefix + " " + SOAP_PREFIX + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb5.Append("</ds:CanonicalizationMethod>");
        sb5.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
        sb5.Append("<ds:Reference URI=\"#" + folderId + "\">");
        sb5.Append("<ds:Transforms>");
        sb5.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
        sb5.Append("<ec:InclusiveNamespaces PrefixList=\"" + prefix + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb5.Append("</ds:Transform>");
        sb5.Append("</ds:Transforms>");
        sb5.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb5.Append("<ds:DigestValue>" + signedDigestBody + "</ds:DigestValue>");
        sb5.Append("</ds:Reference>");
        sb5.Append("<ds:Reference URI=\"#" + str2Id + "\">");
        sb5.Append("<ds:Transforms>");
        sb5.Append("<ds:Transform Algorithm=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#STR-Transform\">");
        sb5.Append("<wsse:TransformationParameters>");
        sb5.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
        sb5.Append("</wsse:TransformationParameters>");
        sb5.Append("</ds:Transform>");
        sb5.Append("</ds:Transforms>");
        sb5.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
        sb5.Append("<ds:DigestValue>" + signedDigestAssertion2 + "</ds:DigestValue>");
        sb5.Append("</ds:Reference>");
        sb5.Append("</ds:SignedInfo>");
        sb5.Append("<ds:SignatureValue>" + sign2 + "</ds:SignatureValue>");
        sb5.Append("<ds:KeyInfo Id=\"" + securityId + "\">");
        sb5.Append("<wsse:SecurityTokenReference wsu:Id=\"" + str1Id + "\">");
        sb5.Append("<wsse:Reference URI=\"#" + cert1Id +
                   "\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\"/>");
        sb5.Append("</wsse:SecurityTokenReference>");
        sb5.Append("</ds:KeyInfo>");
        sb5.Append("</ds:Signature>");
        sb5.Append("</" + "wsse:Security" + ">");

        var security = sb5.ToString();

        // Insert security element into message header.
        var soapResultIndex = signedInfoBody.ToString().IndexOf("</" + SOAP_PREFIX + ":Header>");
        soapResult = signedInfoBody.ToString().Insert(soapResultIndex, security);
        logger.WriteInfo("Wstawiono element security do koperty");
        return true;

        #endregion
      }
      catch (Exception ex)
      {
        // Any exception, including an invalid prefix or a missing RSA key, is reported here and
        // gives a false return.
        errorDesc = $"Wystąpił błąd podczas podpisu wiadomości do eKRN: '{ex}'";
      }

      return false;
    }
  }
}
