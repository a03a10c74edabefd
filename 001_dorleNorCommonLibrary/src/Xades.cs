using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Podpis XAdES-BES otaczany (enveloped): podpis XMLDSig z kwalifikowanymi właściwościami
    /// (czas podpisu, certyfikat podpisującego, format podpisanych danych) oraz jego weryfikacja.
    /// </summary>
    internal static class Xades
    {
        public const string XADES_NAMESPACE = "http://uri.etsi.org/01903/v1.3.2#";
        private const string XADES_PREFIX = "xades";
        private const string SIGNED_PROPERTIES_TYPE = "http://uri.etsi.org/01903#SignedProperties";
        private const string EC_PUBLIC_KEY_OID = "1.2.840.10045.2.1";

        /// <summary>
        /// Podpisuje dokument (lub element o referenceUri, gdy podany) i dołącza podpis do elementu głównego.
        /// shaHash: 1 - SHA-1; 384 - SHA-384; 512 - SHA-512; inne - SHA-256.
        /// </summary>
        public static XmlDocument SignEnveloped(XmlDocument document, X509Certificate2 certificate, int shaHash, string referenceUri)
        {
            var signedXml = new SignedXmlPKCS(document)
            {
                SigningKey = (AsymmetricAlgorithm)certificate.GetRSAPrivateKey() ?? certificate.GetECDsaPrivateKey()
            };
            var (signatureMethod, digestMethod) = GetAlgorithms(shaHash, signedXml.SigningKey is ECDsa);
            if (signatureMethod == "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256")
            {
                SignatureDescriptionsManager.LoadSignatureDescriptors();
            }

            signedXml.Signature.Id = "Signature-" + Guid.NewGuid();
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = signatureMethod;

            var reference = new Reference
            {
                Id = "Reference-" + Guid.NewGuid(),
                Uri = referenceUri ?? string.Empty,
                DigestMethod = digestMethod
            };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;

            BuildXadesStructure(signedXml, document, digestMethod, certificate, out _, reference);
            signedXml.ComputeSignature();

            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document;
        }

        /// <summary>
        /// Dodaje do podpisu obiekt QualifyingProperties z SignedProperties i referencję do nich.
        /// signedPropertiesId - identyfikator elementu SignedProperties.
        /// </summary>
        public static void BuildXadesStructure(SignedXml signedXml, XmlDocument document, string digestMethod, X509Certificate2 certificate,
            out string signedPropertiesId, Reference reference)
        {
            if (string.IsNullOrEmpty(signedXml.Signature.Id))
            {
                signedXml.Signature.Id = "Signature-" + Guid.NewGuid();
            }

            signedPropertiesId = "SignedProperties-" + Guid.NewGuid();

            var qualifyingProperties = document.CreateElement(XADES_PREFIX, "QualifyingProperties", XADES_NAMESPACE);
            qualifyingProperties.SetAttribute("Target", "#" + signedXml.Signature.Id);
            var signedProperties = XMLHelper.CreateNode(document, "SignedProperties", XADES_NAMESPACE, qualifyingProperties, XADES_PREFIX);
            signedProperties.SetAttribute("Id", signedPropertiesId);
            var signatureProperties = XMLHelper.CreateNode(document, "SignedSignatureProperties", XADES_NAMESPACE, signedProperties, XADES_PREFIX);
            XMLHelper.CreateNodeText(document, "SigningTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), XADES_NAMESPACE, signatureProperties, XADES_PREFIX);

            var cert = XMLHelper.CreateNode(document, "Cert", XADES_NAMESPACE,
                XMLHelper.CreateNode(document, "SigningCertificate", XADES_NAMESPACE, signatureProperties, XADES_PREFIX), XADES_PREFIX);
            var certDigest = XMLHelper.CreateNode(document, "CertDigest", XADES_NAMESPACE, cert, XADES_PREFIX);
            XMLHelper.CreateNode(document, "DigestMethod", SignedXml.XmlDsigNamespaceUrl, certDigest, "ds").SetAttribute("Algorithm", digestMethod);
            using (var hash = (HashAlgorithm)CryptoConfig.CreateFromName(digestMethod))
            {
                XMLHelper.CreateNodeText(document, "DigestValue", Convert.ToBase64String(hash.ComputeHash(certificate.RawData)), SignedXml.XmlDsigNamespaceUrl, certDigest, "ds");
            }

            var issuerSerial = XMLHelper.CreateNode(document, "IssuerSerial", XADES_NAMESPACE, cert, XADES_PREFIX);
            XMLHelper.CreateNodeText(document, "X509IssuerName", certificate.Issuer, SignedXml.XmlDsigNamespaceUrl, issuerSerial, "ds");
            XMLHelper.CreateNodeText(document, "X509SerialNumber", BigInteger.Parse("0" + certificate.SerialNumber, System.Globalization.NumberStyles.HexNumber).ToString(),
                SignedXml.XmlDsigNamespaceUrl, issuerSerial, "ds");

            if (reference != null)
            {
                var dataObjectFormat = XMLHelper.CreateNode(document, "DataObjectFormat", XADES_NAMESPACE,
                    XMLHelper.CreateNode(document, "SignedDataObjectProperties", XADES_NAMESPACE, signedProperties, XADES_PREFIX), XADES_PREFIX);
                dataObjectFormat.SetAttribute("ObjectReference", "#" + reference.Id);
                XMLHelper.CreateNodeText(document, "MimeType", "text/xml", XADES_NAMESPACE, dataObjectFormat, XADES_PREFIX);
            }

            var dataObject = new DataObject();
            dataObject.Data = qualifyingProperties.SelectNodes(".");
            signedXml.AddObject(dataObject);

            var propertiesReference = new Reference("#" + signedPropertiesId)
            {
                Type = SIGNED_PROPERTIES_TYPE,
                DigestMethod = digestMethod
            };
            propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(propertiesReference);
        }

        /// <summary>
        /// Weryfikuje każdy podpis XMLDSig w dokumencie: kryptograficznie (addVerifySignByDefault) i,
        /// gdy podano certificateCheck, certyfikat podpisującego (niepusty tekst zwrócony przez funkcję to błąd).
        /// </summary>
        public static bool ValidationSign(string xml, out string errorDesc, bool addVerifySignByDefault = true, Func<X509Certificate2, string> certificateCheck = null)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.LoadXml(xml);
                return ValidationSign(document, out errorDesc, addVerifySignByDefault, certificateCheck);
            }
            catch (Exception ex)
            {
                errorDesc = "Błąd weryfikacji podpisu: " + ex.Message;
                return false;
            }
        }

        public static bool ValidationSign(XmlDocument document, out string errorDesc, bool addVerifySignByDefault = true, Func<X509Certificate2, string> certificateCheck = null)
        {
            errorDesc = null;
            try
            {
                var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count == 0)
                {
                    errorDesc = "Brak podpisu w dokumencie.";
                    return false;
                }

                foreach (XmlElement signature in signatures)
                {
                    var signedXml = new SignedXmlPKCS(document);
                    signedXml.LoadXml(signature);
                    X509Certificate2 certificate = SignerCertificate(signedXml);
                    if (certificate == null)
                    {
                        errorDesc = "Brak certyfikatu w podpisie.";
                        return false;
                    }

                    if (certificate.PublicKey.Oid.Value == EC_PUBLIC_KEY_OID)
                    {
                        SignatureDescriptionsManager.LoadSignatureDescriptors();
                    }

                    if (addVerifySignByDefault && !(certificate.PublicKey.Oid.Value == EC_PUBLIC_KEY_OID
                        ? signedXml.CheckSignature(new CertificateECDsa(certificate))
                        : signedXml.CheckSignature(certificate, true)))
                    {
                        errorDesc = "Podpis jest nieprawidłowy.";
                        return false;
                    }

                    string certificateError = certificateCheck?.Invoke(certificate);
                    if (Utils.HasValue(certificateError))
                    {
                        errorDesc = certificateError;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorDesc = "Błąd weryfikacji podpisu: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Certyfikat podpisującego z KeyInfo pierwszego podpisu w dokumencie (null, gdy go brak).
        /// </summary>
        public static X509Certificate2 GetCertFromSignature(XmlDocument document)
        {
            var signedXml = new SignedXmlPKCS(document);
            signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return SignerCertificate(signedXml);
        }

        private static X509Certificate2 SignerCertificate(SignedXml signedXml)
        {
            X509Certificate2 certificate = null;
            foreach (var clause in signedXml.KeyInfo)
            {
                if (clause is KeyInfoX509Data x509Data && x509Data.Certificates != null && x509Data.Certificates.Count > 0)
                {
                    certificate = (X509Certificate2)x509Data.Certificates[0];
                }
            }

            return certificate;
        }

        public static bool IsSignatureExists(XmlDocument document)
        {
            return document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Count > 0;
        }

        private static (string signatureMethod, string digestMethod) GetAlgorithms(int shaHash, bool ecdsa)
        {
            if (ecdsa)
            {
                return ("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256", SignedXml.XmlDsigSHA256Url);
            }

            switch (shaHash)
            {
                case 1:
                    return (SignedXml.XmlDsigRSASHA1Url, SignedXml.XmlDsigSHA1Url);
                case 384:
                    return (SignedXml.XmlDsigRSASHA384Url, SignedXml.XmlDsigSHA384Url);
                case 512:
                    return (SignedXml.XmlDsigRSASHA512Url, SignedXml.XmlDsigSHA512Url);
                default:
                    return (SignedXml.XmlDsigRSASHA256Url, SignedXml.XmlDsigSHA256Url);
            }
        }

        /// <summary>
        /// Klucz publiczny ECDSA certyfikatu do weryfikacji podpisu (BouncyCastle), także tam, gdzie X509Certificate2
        /// nie udostępnia kluczy EC. Podpis w postaci r||s, jak w XMLDSig.
        /// </summary>
        private class CertificateECDsa : ECDsa
        {
            private readonly Org.BouncyCastle.Crypto.ICipherParameters publicKey;

            public CertificateECDsa(X509Certificate2 certificate)
            {
                publicKey = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.RawData).GetPublicKey();
            }

            public override byte[] SignHash(byte[] hash) => throw new NotSupportedException();

            public override bool VerifyHash(byte[] hash, byte[] signature)
            {
                var signer = new Org.BouncyCastle.Crypto.Signers.ECDsaSigner();
                signer.Init(false, publicKey);
                int half = signature.Length / 2;
                return signer.VerifySignature(hash, new Org.BouncyCastle.Math.BigInteger(1, signature, 0, half), new Org.BouncyCastle.Math.BigInteger(1, signature, half, half));
            }
        }
    }
}
