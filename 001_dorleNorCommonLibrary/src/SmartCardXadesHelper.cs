using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace dorleNor.Common.Library
{
    public static class SmartCardXadesHelper
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
        public static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ds_drivers");

        public static XmlDocument SignEnveloped(XmlDocument document, PKCSCertInfo certInfo, string tokenPin, PKCSTokenService service, ref string errorDesc, int shaHash = 1, string xpathToNodeToSign = null)
        {
            try
            {

                if (xpathToNodeToSign == null)
                {
                    xpathToNodeToSign = "";
                }
                else if (!xpathToNodeToSign.StartsWith("#"))
                {
                    xpathToNodeToSign = "#" + xpathToNodeToSign;
                }

                string digestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                string signatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

                switch (shaHash)
                {
                    case 1:
                        digestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                        signatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                        break;
                    case 256:
                        digestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                        signatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                        break;
                    default:
                        digestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                        signatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                        break;
                }

                var signedXml = new SignedXmlPKCS(document);
                signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString("N");
                signedXml.SignedInfo.Id = "ID-" + Guid.NewGuid().ToString("N");
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
                signedXml.SignedInfo.SignatureMethod = signatureMethod;

                var reference = new Reference()
                {
                    Id = "ID-" + Guid.NewGuid().ToString(),
                    Uri = xpathToNodeToSign,
                    DigestMethod = digestMethod
                };

                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());

                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new RSAKeyValue(certInfo.Certificate.GetRSAPublicKey()));
                keyInfo.AddClause(new KeyInfoX509Data(certInfo.Certificate));

                signedXml.KeyInfo = keyInfo;

                logger.WriteInfo("Budowanie struktury xades");

                Xades.BuildXadesStructure(signedXml, document, digestMethod, certInfo.Certificate, out string data2Sign,
                    reference);

                logger.WriteInfo("Ukończono budowanie struktury xades");

                logger.WriteInfo("Przeliczanie podpisu");

                signedXml.ComputeSignature(new SmartCardSignatureProvider(tokenPin, service), certInfo, ref errorDesc);

                logger.WriteInfo("Przeliczono podpis");

                if (!string.IsNullOrEmpty(errorDesc))
                {
                    return null;
                }

                var xmlDigitalSignature = signedXml.GetXmlWithPrefix();

                document.DocumentElement.AppendChild(document.ImportNode(xmlDigitalSignature, true));

                logger.WriteInfo("Wstawiono podpis do dokumentu");

                return document;
            }
            catch (Exception ex)
            {
                throw new Exception($"Wystąpił błąd podczas tworzenia podpisu: {ex.Message}.");
            }
        }

        public static string CertificateIsValid(X509Certificate2 cert)
        {
            string statedesc = null;
            logger.WriteInfo("Weryfikacja certyfikatu");
            try
            {
                var certificateStatus = CertificateVerification(cert);
                logger.WriteInfo($"Wynik weryfikacji: {certificateStatus}");
                switch (certificateStatus)
                {
                    case CertificateStatusTypes.Revoked:
                        statedesc = "Certyfikat został unieważniony.";
                        break;

                    case CertificateStatusTypes.Unknown:
                        statedesc = "Certyfikat nieznany.";
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteError($"Błąd podczas weryfikacji certyfikatu: {ex}");
                if (ex is AggregateException && ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    statedesc = "Wystąpił problem podczas weryfikacji certyfikatu: " + ex.InnerException.Message + ".";
                }
                else if (!string.IsNullOrEmpty(ex.Message))
                {
                    statedesc = "Wystąpił problem podczas weryfikacji certyfikatu: " + ex.Message + ".";
                }
                else
                {
                    statedesc = "Wystąpił problem podczas weryfikacji certyfikatu.";
                }
            }
            logger.WriteInfo("Koniec weryfikacji certyfikatu");
            return statedesc;
        }

        public static Settings GetCertsSettings()
        {
            var filePath = Path.Combine(ConfigFilePath, "settings.xml");
            if (!File.Exists(filePath))
            {
                throw new Exception("Brak pliku konfiguracyjnego: " + filePath);
            }
            return Utils.Deserialize<Settings>(File.ReadAllText(filePath));
        }

        public static SettingsCACertificate GetCaCertificate(Settings certsSettings, X509Certificate2 certificate)
        {
            var result = certsSettings.LocalStore.Where(x =>
            {
                try
                {
                    var cert = new X509Certificate2(Convert.FromBase64String(x.X509Certificate));
                    if (certificate.IssuerName.Name == cert.SubjectName.Name) // znaleziono certyfikat wydawcy
                    {
                        var isValid = Utils.CheckIsValid(cert, out _);
                        logger.WriteInfo($"Znaleziono odpowiadający {(isValid ? "ważny" : "nieważny")} certyfikat wystawcy: {cert.SubjectName.Name} ({cert.NotBefore} - {cert.NotAfter})");
                        if (isValid)
                        {
                            if (!CertificateHelper.CheckTrustCertWithoutException(cert, certificate, out string errorDesc, X509VerificationFlags.NoFlag))
                            {
                                logger.WriteInfo("Negatywna weryfikacja łańcucha certyfikacji: " + errorDesc);
                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }).ToList();

            if (result.Count > 1)
            {
                throw new Exception("Nie można jednoznacznie zidentyfikować zaufanego certyfikatu");
            }

            return result.FirstOrDefault();
        }

        public static CertificateStatusTypes CertificateVerification(X509Certificate2 certificate)
        {
            var certsSettings = GetCertsSettings();
            var cert = GetCaCertificate(certsSettings, certificate);
            X509Certificate2 caCert = null;
            if (cert != null)
            {
                logger.WriteInfo("Certyfikat nadrzędny: " + Environment.NewLine + cert.X509Certificate);
                caCert = new X509Certificate2(Convert.FromBase64String(cert.X509Certificate));
            }
            string ocspAdress = null;
            string crlAddress = null;
            certificate.GetOCSPAndCRL(ref ocspAdress, ref crlAddress);
            logger.WriteInfo("Znalezione adresy z certyfikatu własnego: OCSP: " + ocspAdress + " / CRL: " + crlAddress);
            if (caCert != null && string.IsNullOrEmpty(ocspAdress))
            {
                caCert.GetOCSPAndCRL(ref ocspAdress, ref crlAddress);
                logger.WriteInfo("Znalezione adresy z certyfikatu nadrzędnego: OCSP: " + ocspAdress + " / CRL: " + crlAddress);
            }
            var status = CertificateStatusTypes.Unknown;
            logger.WriteInfo("Adres usługi OCSP: " + ocspAdress);
            logger.WriteInfo("Adres usługi CRL: " + crlAddress);
            if (caCert != null && !string.IsNullOrEmpty(ocspAdress))
            {
                logger.WriteInfo("Weryfikacja certyfikatu poprzez OCSP");
                var certificateToValidate = BouncyCastleHelper.ConvertToBouncyCastleCertificate(certificate);
                var issuerCertificate = BouncyCastleHelper.ConvertToBouncyCastleCertificate(caCert);
                var ocspResponse = BouncyCastleHelper.SendOCSPRequest(certificateToValidate, issuerCertificate, ocspAdress);
                var ocspRespCert = new X509Certificate2(ocspResponse.GetCerts()[0].GetEncoded());
                var ocspCert = GetCaCertificate(certsSettings, ocspRespCert);
                Org.BouncyCastle.X509.X509Certificate bcIssuerCertificate = ocspCert == null ? issuerCertificate : new Org.BouncyCastle.X509.X509Certificate(Convert.FromBase64String(ocspCert.X509Certificate));
                status = BouncyCastleHelper.VerifyOcspResponse(certificateToValidate, bcIssuerCertificate, ocspResponse);
            }
            else if (!string.IsNullOrEmpty(crlAddress))
            {
                logger.WriteInfo("Weryfikacja certyfikatu poprzez CRL");
                status = BouncyCastleHelper.CheckWithCrl(certificate.GetSerialNumberString().HexToByteArray(), crlAddress);
            }
            else
            {
                throw new Exception("Brak adresu z listą CRL oraz usługą OCSP");
            }

            return status;
        }
    }
}
