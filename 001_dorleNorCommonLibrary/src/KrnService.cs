/*
 * Produces a signed SOAP 1.1 envelope around an episode-reporting request. The caller's payload
 * goes into the Body. A WS-Security header carries the signing certificate, a SAML 2.0 assertion
 * with its own enveloped XML signature, and a message signature over the Body and over a reference
 * to that assertion. SoapEnvelope writes every XML fragment as text, uses SignedXmlWithIdKrn only
 * to compute SHA-1 digests of fragments, signs those digests directly with the certificate's RSA
 * key, and splices hand-written signature elements into the text. StrTransformKrn supplies the
 * digest for the assertion reference, and SignedXmlWithIdKrn lets references find elements by
 * wsu:Id. Digests and signatures stay valid only while each hand-written SignedInfo that is hashed
 * matches, character for character, the one that is inserted.
 */
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.X509;
using dorleNor.Common.Library.Data;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Keeps all working data in locals of SoapEnvelope, so calls share only the static logger.
    /// </summary>
    internal class KrnService
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
        private const int SHA_HASH = 1;

        /// <summary>
        /// Returns true with the finished envelope text in soapResult, or false with a reason in
        /// errorDesc, leaving soapResult null. document must start with '&lt;' followed directly by
        /// the prefixed ZapisEpizodowRequest root tag. certBase64 must hold a certificate with an
        /// RSA private key, because every signature below uses that key. The assertion is valid for
        /// assertionValidTime minutes.
        /// </summary>
        public static bool SoapEnvelope(string document, string certBase64, string password, int assertionValidTime, out string errorDesc, out string soapResult)
        {
            errorDesc = soapResult = null;
            try
            {
                logger.WriteInfo("Wczytywanie certyfikatu TLS");
                var certificateObject = CertificateHelper.ReadCertificate(Convert.FromBase64String(certBase64), password, ref errorDesc, true, true, SHA_HASH);
                // A null certificate ends the call with whatever reason the helper wrote into
                // errorDesc through its ref argument.
                if (certificateObject == null)
                {
                    return false;
                }

                logger.WriteInfo("Zakończenie wczytywania certyfikatów");

                // One UTC instant feeds every SAML timestamp, so IssueInstant, NotBefore and
                // AuthnInstant agree and the validity window is exactly five minutes from it.
                DateTime now = DateTime.UtcNow;
                string soap = "soap";

                // One GUID suffixes every id in the message, so ids are unique per call and the
                // references below can point at them.
                string guid = Guid.NewGuid().ToString();
                string bodyID = "BodyId-" + guid;
                string assertionID = "AssId-" + guid;
                string signatureID = "SigId-" + guid;
                string keyInfoID = "KeyId-" + guid;
                string secTokRefID = "STRId-" + guid;
                string certID = "CertId-" + guid;
                string secTokRefID2 = "STRSAMLId-" + guid;

                // The same key signs the assertion and the message; SignedXml also needs it as
                // SigningKey, although only its digest values are read.
                RSA storeKey = certificateObject.GetRSAPrivateKey();

                // DER certificate in Base64, embedded both in the assertion's KeyInfo and in the
                // BinarySecurityToken.
                string certData = Convert.ToBase64String(certificateObject.GetRawCertData());

                #region Body hash value

                StringBuilder body = new StringBuilder();
                // Takes the text between '<' and the colon. Example: '<ns2:ZapisEpizodowRequest
                // xmlns:ns2=...' has the colon at index 4, so Substring(1, 3) gives 'ns2'. Without
                // the tag IndexOf returns -1, Substring throws, and the catch reports it.
                var ekrnPrefix = document.Substring(1, document.IndexOf(":ZapisEpizodowRequest", StringComparison.Ordinal) - 1);
                logger.WriteInfo($"Odnaleziono prefix do ZapisEpizodowRequest: {ekrnPrefix}");

                // The Envelope declares the request prefix so the payload can drop its own
                // declaration and inherit it, which is why later canonicalizations name that
                // prefix as inclusive.
                body.Append("<" + soap + ":Envelope xmlns:" + ekrnPrefix + "=\"http://pib.nio.pl/uslugi/epizody\" xmlns:" + soap + "=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                body.Append("<" + soap + ":Header></" + soap + ":Header>");
                // The message signature's Body reference points at this wsu:Id, which
                // SignedXmlWithIdKrn resolves through its wsu fallback.
                body.AppendLine("<" + soap + ":Body wsu:Id=\"" + bodyID + "\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
                // Matches the declaration only in this exact spelling, with one leading space and
                // double quotes.
                body.AppendLine(document.Replace(" xmlns:" + ekrnPrefix + "=\"http://pib.nio.pl/uslugi/epizody\"", string.Empty));
                body.Append("</" + soap + ":Body>");
                body.Append("</" + soap + ":Envelope>");

                // The header is later spliced into this exact string rather than a reserialized
                // document, so the Body that is sent is the one digested.
                string unsignedSoapMessage = body.ToString();

                // Whitespace is preserved so the newlines added by AppendLine around the payload
                // are part of the digested Body, as they are in the text that is sent.
                XmlDocument bodyDoc = new XmlDocument() { PreserveWhitespace = true };
                bodyDoc.LoadXml(unsignedSoapMessage);
                SignedXmlWithIdKrn signedBodyXml = new SignedXmlWithIdKrn(bodyDoc)
                {
                    SignedInfo = {
                        SignatureMethod = SignedXml.XmlDsigRSASHA1Url,
                        CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl },
                    SigningKey = storeKey
                };

                Reference bodyRef = new Reference
                {
                    Uri = "#" + bodyID,
                    DigestMethod = SignedXml.XmlDsigSHA1Url
                };

                // The request prefix is an inclusive namespace, so the digest includes its
                // declaration inherited from the Envelope; the header's Body reference writes the
                // same PrefixList.
                bodyRef.AddTransform(new XmlDsigExcC14NTransform(ekrnPrefix));

                signedBodyXml.AddReference(bodyRef);
                signedBodyXml.ComputeSignature();

                // GetXml returns ds:Signature; its first child is SignedInfo, whose last child is
                // the single Reference, and that Reference's inner text is just its DigestValue
                // because Transforms and DigestMethod contain no text.
                string bodyHashDigValue = signedBodyXml.GetXml().FirstChild.LastChild.InnerText;

                logger.WriteInfo("Przeliczono podpis koperty");

                #endregion

                #region Assertion hash value

                // Written with no whitespace between tags, which lets the non-preserving load
                // below and the later text insertion agree.
                StringBuilder saml = new StringBuilder();
                saml.Append(string.Format("<saml2:Assertion ID=\"{0}\" IssueInstant=\"{1:yyyy-MM-ddTHH:mm:ss.fffZ}\" Version=\"2.0\" xsi:type=\"saml2:AssertionType\" xmlns:saml2=\"urn:oasis:names:tc:SAML:2.0:assertion\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">",
                    assertionID, now));
                saml.Append("<saml2:Issuer/>");
                saml.Append("<saml2:Subject>");
                saml.Append("<saml2:NameID Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified\"/>");
                saml.Append("<saml2:SubjectConfirmation Method=\"urn:oasis:names:tc:SAML:2.0:cm:sender-vouches\"/>");
                saml.Append("</saml2:Subject>");
                // The assertion is valid from now until assertionValidTime minutes later.
                saml.Append(string.Format("<saml2:Conditions NotBefore=\"{0:yyyy-MM-ddTHH:mm:ss.fffZ}\" NotOnOrAfter=\"{1:yyyy-MM-ddTHH:mm:ss.fffZ}\"/>",
                    now, now.AddMinutes(assertionValidTime)));
                saml.Append(string.Format("<saml2:AuthnStatement AuthnInstant=\"{0:yyyy-MM-ddTHH:mm:ss.fffZ}\">", now));
                saml.Append("<saml2:AuthnContext>");
                saml.Append("<saml2:AuthnContextClassRef>urn:oasis:names:tc:SAML:2.0:ac:classes:Password</saml2:AuthnContextClassRef>");
                saml.Append("</saml2:AuthnContext>");
                saml.Append("</saml2:AuthnStatement>");
                saml.Append("</saml2:Assertion>");

                string samlAssertion = saml.ToString();

                // Whitespace is not preserved, but the assertion text has none between tags, so
                // the digest matches the string inserted later.
                XmlDocument samlDoc = new XmlDocument() { PreserveWhitespace = false };
                samlDoc.LoadXml(samlAssertion);

                SignedXmlWithIdKrn signedSamlXml = new SignedXmlWithIdKrn(samlDoc)
                {
                    SignedInfo = {
                        SignatureMethod = SignedXml.XmlDsigRSASHA1Url,
                        CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl },
                    SigningKey = storeKey
                };

                // The assertion's ID attribute is found by the base class lookup.
                Reference samlRef = new Reference
                {
                    Uri = "#" + assertionID,
                    DigestMethod = SignedXml.XmlDsigSHA1Url
                };

                // The enveloped-signature transform is listed although no signature exists yet; a
                // verifier removes the inserted ds:Signature first and gets this same content, so
                // the digest remains valid after insertion.
                samlRef.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                samlRef.AddTransform(new XmlDsigExcC14NTransform());

                signedSamlXml.AddReference(samlRef);
                signedSamlXml.ComputeSignature();

                // Digest of the unsigned assertion, written into both the SignedInfo that is
                // signed and the one inserted.
                string assertionHashDigValue = signedSamlXml.GetXml().FirstChild.LastChild.InnerText;
                logger.WriteInfo("Przeliczono podpis asercji");

                #endregion

                #region Assertion signature

                // Stand-alone copy of the SignedInfo inserted into the assertion below. Exclusive
                // canonicalization renders the ds declaration on SignedInfo in both places, so
                // both produce the same canonical bytes.
                StringBuilder sigInfoSaml = new StringBuilder();
                sigInfoSaml.Append("<ds:SignedInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
                sigInfoSaml.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                sigInfoSaml.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
                sigInfoSaml.Append("<ds:Reference URI=\"#" + assertionID + "\">");
                sigInfoSaml.Append("<ds:Transforms>");
                sigInfoSaml.Append("<ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>");
                sigInfoSaml.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                sigInfoSaml.Append("</ds:Transforms>");
                sigInfoSaml.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                sigInfoSaml.Append("<ds:DigestValue>" + assertionHashDigValue + "</ds:DigestValue>");
                sigInfoSaml.Append("</ds:Reference>");
                sigInfoSaml.Append("</ds:SignedInfo>");

                string signSamlInfoString = sigInfoSaml.ToString();

                XmlDocument signSamlInfoDoc = new XmlDocument() { PreserveWhitespace = false };
                signSamlInfoDoc.LoadXml(signSamlInfoString);

                SignedXmlWithIdKrn doc = new SignedXmlWithIdKrn(signSamlInfoDoc)
                {
                    SignedInfo = {
                        SignatureMethod = SignedXml.XmlDsigRSASHA1Url,
                        CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl },
                    SigningKey = storeKey
                };

                // An empty URI references the whole loaded SignedInfo, so the computed DigestValue
                // is the SHA-1 of its exclusive canonical form, the hash an RSA-SHA1 signature
                // over SignedInfo is built on.
                Reference reference = new Reference
                {
                    Uri = string.Empty,
                    DigestMethod = SignedXml.XmlDsigSHA1Url
                };

                reference.AddTransform(new XmlDsigExcC14NTransform());

                doc.AddReference(reference);
                doc.ComputeSignature();

                var innerXml = doc.GetXml().FirstChild.LastChild;
                var innerText = innerXml.InnerText;
                // Decoded back to the raw 20-byte hash so it can be signed directly.
                byte[] signedInfoHash = Convert.FromBase64String(innerText);

                // SignHash applies PKCS#1 v1.5 padding to the given SHA-1 hash and signs it, which
                // equals an RSA-SHA1 signature over the canonical SignedInfo.
                string assertionSignatureValue = Convert.ToBase64String(storeKey.SignHash(signedInfoHash, HashAlgorithmName.SHA1,
                    RSASignaturePadding.Pkcs1));

                #endregion

                #region Insert signature to assertion

                // Repeats the SignedInfo hashed above exactly; changing one without the other
                // invalidates the assertion signature. KeyInfo carries the certificate itself.
                StringBuilder sigInfoSamlToInsert = new StringBuilder();
                sigInfoSamlToInsert.Append("<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
                sigInfoSamlToInsert.Append("<ds:SignedInfo>");
                sigInfoSamlToInsert.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                sigInfoSamlToInsert.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
                sigInfoSamlToInsert.Append("<ds:Reference URI=\"#" + assertionID + "\">");
                sigInfoSamlToInsert.Append("<ds:Transforms>");
                sigInfoSamlToInsert.Append("<ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>");
                sigInfoSamlToInsert.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                sigInfoSamlToInsert.Append("</ds:Transforms>");
                sigInfoSamlToInsert.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                sigInfoSamlToInsert.Append("<ds:DigestValue>" + assertionHashDigValue + "</ds:DigestValue>");
                sigInfoSamlToInsert.Append("</ds:Reference>");
                sigInfoSamlToInsert.Append("</ds:SignedInfo>");
                sigInfoSamlToInsert.Append("<ds:SignatureValue>" + assertionSignatureValue + "</ds:SignatureValue>");
                sigInfoSamlToInsert.Append("<ds:KeyInfo>");
                sigInfoSamlToInsert.Append("<ds:X509Data>");
                sigInfoSamlToInsert.Append("<ds:X509Certificate>" + certData + "</ds:X509Certificate>");
                sigInfoSamlToInsert.Append("</ds:X509Data>");
                sigInfoSamlToInsert.Append("</ds:KeyInfo>");
                sigInfoSamlToInsert.Append("</ds:Signature>");

                // SAML places Signature right after Issuer, so it goes in front of the Subject
                // start tag; the search relies on the literal tag written above.
                string securedAssertion = samlAssertion.Insert(samlAssertion.IndexOf("<saml2:Subject>"),
                    sigInfoSamlToInsert.ToString());

                XmlDocument securedAssertionDoc = new XmlDocument() { PreserveWhitespace = false };
                // Loading checks that the spliced assertion is well formed and gives the next
                // digest its input.
                securedAssertionDoc.LoadXml(securedAssertion);

                logger.WriteInfo("Wstawiono wartość asercji");

                #endregion

                #region Assertion hash value - 2nd attempt

                SignedXmlWithIdKrn signedSamlXml2 = new SignedXmlWithIdKrn(securedAssertionDoc)
                {
                    SignedInfo = {
                        SignatureMethod = SignedXml.XmlDsigRSASHA1Url,
                        CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl },
                    SigningKey = storeKey
                };

                // An empty URI makes the whole signed assertion, signature included, the digest
                // input, passed through StrTransformKrn.
                Reference samlRef2 = new Reference
                {
                    Uri = string.Empty,
                    DigestMethod = SignedXml.XmlDsigSHA1Url
                };

                // Canonicalizes exclusively and then adds an empty default namespace declaration;
                // the resulting digest is what the header's reference to the assertion token
                // carries.
                samlRef2.AddTransform(new StrTransformKrn());

                signedSamlXml2.AddReference(samlRef2);
                signedSamlXml2.ComputeSignature();

                logger.WriteInfo("Przeliczono ponownie podpis asercji");

                // Read through the same SignedInfo, Reference and DigestValue path as the Body
                // digest.
                string assertionHashDigValue2 =
                    signedSamlXml2.GetXml().FirstChild.LastChild.InnerText;

                #endregion

                #region Wsse element hash value

                // Stand-alone copy of the message SignedInfo. In the final message the request
                // prefix and soap come from the Envelope; declaring them here and naming them in
                // the InclusiveNamespaces PrefixList makes the canonical form carry the same
                // declarations in both places. Exclusive canonicalization renders wsse on
                // TransformationParameters in both places.
                StringBuilder wsseSignInfo = new StringBuilder();
                wsseSignInfo.Append("<ds:SignedInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:" + ekrnPrefix + "=\"http://pib.nio.pl/uslugi/epizody\" xmlns:" + soap + "=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                wsseSignInfo.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
                wsseSignInfo.Append("<ec:InclusiveNamespaces PrefixList=\"" + ekrnPrefix + " " + soap + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseSignInfo.Append("</ds:CanonicalizationMethod>");
                wsseSignInfo.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
                // The first reference covers the Body with its earlier digest; the second covers
                // the SecurityTokenReference that identifies the assertion, using the
                // STR-Transform digest.
                wsseSignInfo.Append("<ds:Reference URI=\"#" + bodyID + "\">");
                wsseSignInfo.Append("<ds:Transforms>");
                wsseSignInfo.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
                wsseSignInfo.Append("<ec:InclusiveNamespaces PrefixList=\"" + ekrnPrefix + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseSignInfo.Append("</ds:Transform>");
                wsseSignInfo.Append("</ds:Transforms>");
                wsseSignInfo.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                wsseSignInfo.Append("<ds:DigestValue>" + bodyHashDigValue + "</ds:DigestValue>");
                wsseSignInfo.Append("</ds:Reference>");
                wsseSignInfo.Append("<ds:Reference URI=\"#" + secTokRefID2 + "\">");
                wsseSignInfo.Append("<ds:Transforms>");
                wsseSignInfo.Append("<ds:Transform Algorithm=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#STR-Transform\">");
                wsseSignInfo.Append("<wsse:TransformationParameters>");
                wsseSignInfo.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseSignInfo.Append("</wsse:TransformationParameters>");
                wsseSignInfo.Append("</ds:Transform>");
                wsseSignInfo.Append("</ds:Transforms>");
                wsseSignInfo.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                wsseSignInfo.Append("<ds:DigestValue>" + assertionHashDigValue2 + "</ds:DigestValue>");
                wsseSignInfo.Append("</ds:Reference>");
                wsseSignInfo.Append("</ds:SignedInfo>");

                string signInfoSecurityString = wsseSignInfo.ToString();

                XmlDocument signInfoSecurityDoc = new XmlDocument() { PreserveWhitespace = false };
                signInfoSecurityDoc.LoadXml(signInfoSecurityString);

                // Hashes this SignedInfo only; its canonicalization method then gets the same
                // inclusive prefixes.
                SignedXmlWithIdKrn securitySignedInfo = new SignedXmlWithIdKrn(signInfoSecurityDoc)
                {
                    SignedInfo = {
                        SignatureMethod = SignedXml.XmlDsigRSASHA1Url,
                        CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl },
                    SigningKey = storeKey
                };

                ((XmlDsigExcC14NTransform)securitySignedInfo.SignedInfo.CanonicalizationMethodObject).InclusiveNamespacesPrefixList = ekrnPrefix + " " + soap;

                Reference wsseReference = new Reference
                {
                    Uri = string.Empty,
                    DigestMethod = SignedXml.XmlDsigSHA1Url
                };

                // Uses the same inclusive prefix list, so the hash is taken over the canonical
                // form a verifier computes for the SignedInfo inside the Security header.
                wsseReference.AddTransform(new XmlDsigExcC14NTransform(ekrnPrefix + " " + soap));
                securitySignedInfo.AddReference(wsseReference);
                securitySignedInfo.ComputeSignature();

                logger.WriteInfo("Przeliczono podpis SecuritySignedInfo");

                // Digest of the canonical SignedInfo, decoded and signed as with the assertion;
                // the Base64 result becomes the message SignatureValue.
                byte[] wsseSignedInfoHash = Convert.FromBase64String(securitySignedInfo.GetXml().FirstChild.LastChild.InnerText);
                string securitySignedInfoHashDigValue = Convert.ToBase64String(storeKey.SignHash(wsseSignedInfoHash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

                #endregion

                #region Insert signature to wsse element

                // Order inside Security: the certificate token, the signed assertion, the token
                // reference naming the assertion by its ID, then the message signature.
                StringBuilder wsseElementToInsert = new StringBuilder();
                wsseElementToInsert.Append("<wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
                wsseElementToInsert.Append("<wsse:BinarySecurityToken EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\" wsu:Id=\"" + certID + "\">" + certData + "</wsse:BinarySecurityToken>");
                // Inserted as the same text that was loaded and digested, and it declares its own
                // namespaces, so it canonicalizes as it did then.
                wsseElementToInsert.Append(securedAssertion);
                wsseElementToInsert.Append("<wsse:SecurityTokenReference wsse11:TokenType=\"http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0\" wsu:Id=\"" + secTokRefID2 + "\" xmlns:wsse11=\"http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd\">");
                wsseElementToInsert.Append("<wsse:KeyIdentifier ValueType=\"http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLID\">" + assertionID + "</wsse:KeyIdentifier>");
                wsseElementToInsert.Append("</wsse:SecurityTokenReference>");
                wsseElementToInsert.Append("<ds:Signature Id=\"" + signatureID + "\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
                // Must equal the stand-alone SignedInfo hashed above, except that its namespace
                // declarations now come from Signature, Security and Envelope.
                wsseElementToInsert.Append("<ds:SignedInfo>");
                wsseElementToInsert.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
                wsseElementToInsert.Append("<ec:InclusiveNamespaces PrefixList=\"" + ekrnPrefix + " " + soap + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseElementToInsert.Append("</ds:CanonicalizationMethod>");
                wsseElementToInsert.Append("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
                wsseElementToInsert.Append("<ds:Reference URI=\"#" + bodyID + "\">");
                wsseElementToInsert.Append("<ds:Transforms>");
                wsseElementToInsert.Append("<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\">");
                wsseElementToInsert.Append("<ec:InclusiveNamespaces PrefixList=\"" + ekrnPrefix + "\" xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseElementToInsert.Append("</ds:Transform>");
                wsseElementToInsert.Append("</ds:Transforms>");
                wsseElementToInsert.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                wsseElementToInsert.Append("<ds:DigestValue>" + bodyHashDigValue + "</ds:DigestValue>");
                wsseElementToInsert.Append("</ds:Reference>");
                wsseElementToInsert.Append("<ds:Reference URI=\"#" + secTokRefID2 + "\">");
                wsseElementToInsert.Append("<ds:Transforms>");
                wsseElementToInsert.Append("<ds:Transform Algorithm=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#STR-Transform\">");
                wsseElementToInsert.Append("<wsse:TransformationParameters>");
                wsseElementToInsert.Append("<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>");
                wsseElementToInsert.Append("</wsse:TransformationParameters>");
                wsseElementToInsert.Append("</ds:Transform>");
                wsseElementToInsert.Append("</ds:Transforms>");
                wsseElementToInsert.Append("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");
                wsseElementToInsert.Append("<ds:DigestValue>" + assertionHashDigValue2 + "</ds:DigestValue>");
                wsseElementToInsert.Append("</ds:Reference>");
                wsseElementToInsert.Append("</ds:SignedInfo>");
                wsseElementToInsert.Append("<ds:SignatureValue>" + securitySignedInfoHashDigValue + "</ds:SignatureValue>");
                // KeyInfo points at the BinarySecurityToken by its wsu:Id, so the verifier takes
                // the key from that certificate.
                wsseElementToInsert.Append("<ds:KeyInfo Id=\"" + keyInfoID + "\">");
                wsseElementToInsert.Append("<wsse:SecurityTokenReference wsu:Id=\"" + secTokRefID + "\">");
                wsseElementToInsert.Append("<wsse:Reference URI=\"#" + certID + "\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\"/>");
                wsseElementToInsert.Append("</wsse:SecurityTokenReference>");
                wsseElementToInsert.Append("</ds:KeyInfo>");
                wsseElementToInsert.Append("</ds:Signature>");
                wsseElementToInsert.Append("</wsse:Security>");

                string securityElementString = wsseElementToInsert.ToString();
                // Inserted as text before the Header end tag; the Body is untouched, so its digest
                // still holds.
                soapResult = unsignedSoapMessage.Insert(unsignedSoapMessage.IndexOf("</" + soap + ":Header>"),
                    securityElementString);

                logger.WriteInfo("Wstawiono element security do koperty");

                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing request prefix or an unreadable certificate,
                // ends here; soapResult stays null and errorDesc holds the full exception text.
                errorDesc = $"Wystąpił błąd podczas podpisu wiadomości do eKRN: '{ex}'";
            }

            return false;
        }
    }

    /// <summary>
    /// Exclusive canonicalization reported under the WS-Security STR-Transform URI, serialized with
    /// a TransformationParameters child, with its canonical output adjusted before digesting.
    /// </summary>
    public class StrTransformKrn : XmlDsigExcC14NTransform
    {
        public const string STR_URI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#STR-Transform";

        public StrTransformKrn()
        {
            // Algorithm is the URI that the generated Transform element names.
            Algorithm = STR_URI;
        }

        /// <summary>
        /// Replaces the base InclusiveNamespaces content. The serialized Transform gets a
        /// wsse:TransformationParameters element holding an exclusive-canonicalization
        /// CanonicalizationMethod, matching the hand-written references. Only the children of the
        /// temporary Transform element are returned.
        /// </summary>
        protected override XmlNodeList GetInnerXml()
        {
            var xmlDoc = new XmlDocument();
            var transformElement = xmlDoc.CreateElement("ds", "Transform", "http://www.w3.org/2000/09/xmldsig#");
            transformElement.SetAttribute("Algorithm", STR_URI);

            var parametersElement = xmlDoc.CreateElement("wsse", "TransformationParameters", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            var canonicalizationElement = xmlDoc.CreateElement("ds", "CanonicalizationMethod", "http://www.w3.org/2000/09/xmldsig#");
            canonicalizationElement.SetAttribute("Algorithm", SignedXml.XmlDsigExcC14NTransformUrl);

            parametersElement.AppendChild(canonicalizationElement);
            transformElement.AppendChild(parametersElement);

            return transformElement.ChildNodes;
        }

        public override object GetOutput()
        {
            // The base transform yields the canonical bytes as a Stream; any other output type
            // passes through unchanged.
            var obj = base.GetOutput();
            var objStream = obj as System.IO.Stream;

            if (objStream != null)
            {
                XmlDocument securedAssertionDoc = new XmlDocument() { PreserveWhitespace = false };
                // Reparses the canonical bytes so they can be edited as a string.
                securedAssertionDoc.Load(objStream);

                string safeOutput = securedAssertionDoc.OuterXml;
                // Inserts an empty default namespace declaration after the root element name.
                // Example: '<saml2:Assertion xmlns:saml2=...' becomes '<saml2:Assertion xmlns=""
                // xmlns:saml2=...'. This works because canonical output has no XML declaration and
                // the root has attributes.
                string samlWithNs = safeOutput.Insert(safeOutput.IndexOf(' '), " xmlns=\"\"");

                // StreamWriter on a bare stream writes UTF-8 without a byte-order mark; the stream
                // is rewound so the digest reads from its start.
                MemoryStream newStream = new MemoryStream();
                StreamWriter writer = new StreamWriter(newStream);
                writer.Write(samlWithNs);
                writer.Flush();
                newStream.Position = 0;
                obj = newStream;
            }

            return obj;
        }
    }
}
