using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Extensions = Org.BouncyCastle.X509.Extension.X509ExtensionUtilities;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Klasa dostarcza statyczne metody wykorzystujące bibliotekę BouncyCastle do operacji na certyfikatach i listach CRL.
    /// </summary>
    public static class BouncyCastleHelper
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Identyfikator rozszerzania AIA w certyfikatach X509.
        /// </summary>
        public const string AIA_OID = "1.3.6.1.5.5.7.1.1";

        /// <summary>
        /// Identyfikator rozszerzenia OCSP w AIA certyfikatów X509.
        /// </summary>
        public const string OCSP_OID = "1.3.6.1.5.5.7.48.1";

        /// <summary>
        /// Identyfikator rozszerzania CDP w certyfikatach X509.
        /// </summary>
        public const string CRL_OID = "2.5.29.31";

        /// <summary>
        /// Timeout serwera CRL/OCSP.
        /// </summary>
        public const int CrlServerTimeout = 60;

        /// <summary>
        /// Algorytmy szyfrowania.
        /// </summary>
        public static class CipherAlgorithms
        {
            public const string RSAES_PKCS1_V1_5 = "RSAES-PKCS1-V1_5";

            public const string RSA_OAEP_256 = "RSA-OAEP-256";
        }

        #region AIA/OCSP

        /// <summary>
        /// Pobieranie adresu OCSP z dodatkowych informacji o dostępie do urzędu certyfikującego (AccessInfoAuthority).
        /// </summary>
        /// <param name="extData">Dane zawierającego dodatkowe informacje o dostępie do urzędu certyfikującego (AccessInfoAuthority).</param>
        /// <returns>Adres OCSP.</returns>
        public static List<string> GetOCSPUrl(byte[] extData)
        {
            List<string> responderList = new List<string>();
            try
            {
                Asn1Object asnOcspObj = new Asn1InputStream(extData).ReadObject();
                if(asnOcspObj == null)
                {
                    return null;
                }

                Asn1Sequence accessDescriptionASN1Seq = (Asn1Sequence)asnOcspObj;
                foreach (Asn1Sequence accessDescription in accessDescriptionASN1Seq)
                {
                    DerObjectIdentifier accessMethod = (DerObjectIdentifier)accessDescription[0];
                    if (accessMethod.Id.Equals(OCSP_OID))
                    {
                        GeneralName accessLocation = GeneralName.GetInstance((Asn1TaggedObject)accessDescription[1]);
                        responderList.Add(DerIA5String.GetInstance(accessLocation.Name).GetString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas parsowania AIA.", ex);
            }

            return responderList;
        }

        #endregion

        #region CRL

        /// <summary>
        /// Pobieranie adresu URL listy CRL z rozszerzenia CDP certyfikatu.
        /// </summary>        
        /// <param name="extData">Dane rozszerzenia CDP certyfikatu.</param>        
        /// <returns>Adres URL listy CRL.</returns>
        public static List<string> GetCrlUrl(byte[] extData)
        {
            List<string> responderList = new List<string>();

            try
            {
                Asn1Object asnCrlDistObj = new Asn1InputStream(extData).ReadObject();
                if (asnCrlDistObj == null)
                {
                    return null;
                }

                CrlDistPoint distPoint = CrlDistPoint.GetInstance(asnCrlDistObj);

                foreach (DistributionPoint point in distPoint.GetDistributionPoints())
                {
                    DistributionPointName distributionPointName = point.DistributionPointName;

                    if (distributionPointName != null && distributionPointName.Type == DistributionPointName.FullName)
                    {
                        GeneralName[] generalNames = GeneralNames.GetInstance(distributionPointName.Name).GetNames();

                        for (int j = 0; j < generalNames.Length; j++)
                        {
                            if (generalNames[j].TagNo == GeneralName.UniformResourceIdentifier)
                            {
                                string url = DerIA5String.GetInstance(generalNames[j].Name).GetString();
                                responderList.Add(url);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Błąd podczas parsowania punktów dystrybucji listy CRL.", ex);
            }                       

            return responderList;
        }

        #endregion                    

        /// <summary>
        /// Konwersja certyfikatu X509Certificate2 do formatu biblioteki BouncyCastle zawierającego impelentację certyfikatu X509.
        /// </summary>
        /// <param name="certificate">Certyfikat.</param>
        /// <returns>Certyfikat w postaci obiektu X509Certificate.</returns>
        public static Org.BouncyCastle.X509.X509Certificate ConvertToBouncyCastleCertificate(X509Certificate2 certificate)
        {
            return DotNetUtilities.FromX509Certificate(certificate);
        }
        
        /// <summary>
        /// Sprawdzanie wskazanego numeru seryjnego certyfikatu z zawartością listy CRL.
        /// </summary>
        /// <param name="serialNumber">Numer seryjny certyfikatu.</param>
        /// <param name="crlUrl">Adres URL listy CRL.</param>
        /// <param name="issuerCert">Certyfikat wystawcy, którego podpis musi nosić lista CRL (null, gdy wystawca nie jest znany).</param>
        /// <returns>Status certyfikatu: Revoked = certyfikat na liście unieważnionych; Good = certyfikat nie znajduje się na liście unieważnionych; Unknown = brak listy CRL.</returns>
        public static CertificateStatusTypes CheckWithCrl(byte[] serialNumber, string crlUrl, Org.BouncyCastle.X509.X509Certificate issuerCert = null)
        {
            var currentCRL = CertificatesApiClient.GetCrl(crlUrl);
            if (currentCRL == null)
            {
                return CertificateStatusTypes.Unknown;
            }
            if (issuerCert != null)
            {
                try
                {
                    currentCRL.Verify(issuerCert.GetPublicKey());
                }
                catch (Exception ex)
                {
                    throw new Exception("Nieprawidłowy podpis listy CRL", ex);
                }
            }
            if (currentCRL.NextUpdate.HasValue && currentCRL.NextUpdate.Value.ToUniversalTime() < DateTime.UtcNow)
            {
                throw new Exception("Lista CRL jest nieaktualna");
            }
            var sn = new BigInteger(serialNumber);
            return currentCRL.GetRevokedCertificate(sn) == null ? CertificateStatusTypes.Good : CertificateStatusTypes.Revoked;
        }
        
        /// <summary>
        /// Sprawdzanie statusu certyfikatu w odpowiedzi usługi OCSP.
        /// </summary>
        /// <param name="certificate">Certyfikat, którego status se sprawdza.</param>
        /// <param name="issuerCert">Certyfikat dostawcy usługi.</param>
        /// <param name="ocspUrl">Adres usługi OCSP.</param>
        /// <returns>Status certyfikatu.</returns>
        public static CertificateStatusTypes CheckWithOcsp(Org.BouncyCastle.X509.X509Certificate certificate,
                                     Org.BouncyCastle.X509.X509Certificate issuerCert, string ocspUrl)
        {
            var basicOcspResponse = SendOCSPRequest(certificate, issuerCert, ocspUrl);

            var status = VerifyOcspResponse(certificate, issuerCert, basicOcspResponse);

            return status;
        }

        /// <summary>
        /// Wysłanie zapytania o status certyfikatu do usługi OCSP.
        /// </summary>
        /// <param name="certificate">Certyfikat, którego status się sprawdza.</param>
        /// <param name="issuerCert">Certyfikat dostawcy usługi.</param>
        /// <param name="ocspUrl">Adres usługi OCSP.</param>
        /// <returns>Odpowiedź szczegółowa z usługi OCSP.</returns>
        public static Org.BouncyCastle.Ocsp.BasicOcspResp SendOCSPRequest(Org.BouncyCastle.X509.X509Certificate certificate,
                            Org.BouncyCastle.X509.X509Certificate issuerCert, string ocspUrl)
        {
            if (string.IsNullOrEmpty(ocspUrl))
            {
                throw new Exception("Brak adresu URL usługi OCSP.");
            }

            var request = GenerateOcspRequest(issuerCert, certificate.SerialNumber);
            var ocspRequest = request.GetEncoded();

            logger.WriteInfo($"Żądanie OCSP: {Convert.ToBase64String(ocspRequest)}");

            var ocspResp = new OcspResp(CertificatesApiClient.PostOcsp(ocspRequest, ocspUrl));

            if (ocspResp.Status == OcspRespStatus.Successful)
            {
                var basicOcspResp = (BasicOcspResp)ocspResp.GetResponseObject();
                // A nonce in the response must be the one sent, so an old response cannot be replayed.
                var nonce = basicOcspResp.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce);
                if (nonce != null && !nonce.Equals(request.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce)))
                {
                    throw new Exception("Nieprawidłowy nonce odpowiedzi OCSP");
                }
                return basicOcspResp;
            }
            throw new Exception($"Nieznany status '{ocspResp.Status}'.");
        }

        /// <summary>
        /// Sprawdzanie odpowiedzi z serwera OCSP.
        /// </summary>
        /// <param name="eeCert">Certyfikat końcowy (EE).</param>
        /// <param name="issuerCert">Certyfikat dostawcy usługi OCSP.</param>
        /// <param name="basicOcspResponse">Odpowiedź z serwera OCSP.</param>
        /// <returns>Status certyfikatu: ważny/unieważniony.</returns>
        public static CertificateStatusTypes VerifyOcspResponse(Org.BouncyCastle.X509.X509Certificate eeCert,
            Org.BouncyCastle.X509.X509Certificate issuerCert,
            Org.BouncyCastle.Ocsp.BasicOcspResp basicOcspResponse)
        {
            ValidateResponse(basicOcspResponse, issuerCert);

            if (basicOcspResponse.Responses.Length == 1)
            {
                SingleResp single = basicOcspResponse.Responses[0];

                ValidateCertificateId(issuerCert, eeCert, single.GetCertID());

                ValidateResponseValidity(single);

                var certificateStatus = single.GetCertStatus();
                if (certificateStatus == CertificateStatus.Good)
                {
                    return CertificateStatusTypes.Good;
                }

                if (certificateStatus is RevokedStatus)
                {
                    return CertificateStatusTypes.Revoked;
                }

                return CertificateStatusTypes.Unknown;
            }
            return CertificateStatusTypes.Unknown;
        }

        private static void ValidateResponse(BasicOcspResp or, Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            ValidateResponseSignature(or);

            ValidateSignerAuthorization(issuerCert, or.GetCerts()[0]);
        }

        private static void ValidateSignerAuthorization(
            Org.BouncyCastle.X509.X509Certificate issuerCert,
            Org.BouncyCastle.X509.X509Certificate signerCert)
        {
            bool signed = issuerCert.SubjectDN.Equivalent(signerCert.IssuerDN);
            if (!signed || !CertificateHelper.CheckTrustCert(new X509Certificate2(issuerCert.GetEncoded()), new X509Certificate2(signerCert.GetEncoded()), X509VerificationFlags.NoFlag))
            {
                throw new Exception("Nieprawidłowy sygnatariusz OCSP");
            }

            // A responder other than the CA itself must hold the OCSP-signing key purpose.
            if (!signerCert.Equals(issuerCert) && !(signerCert.GetExtendedKeyUsage()?.Contains(KeyPurposeID.id_kp_OCSPSigning) ?? false))
            {
                throw new Exception("Sygnatariusz OCSP nie jest uprawniony do podpisywania odpowiedzi");
            }
        }

        private static void ValidateResponseSignature(BasicOcspResp or)
        {
            Org.BouncyCastle.X509.X509Certificate[] certs = or.GetCerts();

            if (!certs.AnyLazy())
            {
                throw new Exception("Brak certyfikatu w odpowiedzi OCSP");
            }

            logger.WriteInfo($"Certyfikat z odpowiedzi OCSP: {Convert.ToBase64String(certs.First().GetEncoded())}");

            if (!or.Verify(certs.First().GetPublicKey()))
            {
                throw new Exception("Nieprawidłowy podpis odpowiedzi OCSP");
            }
        }

        private static void ValidateCertificateId(Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.X509.X509Certificate eeCert, CertificateID certificateId)
        {
            CertificateID id = new CertificateID(
                new AlgorithmIdentifier(OiwObjectIdentifiers.IdSha1, DerNull.Instance),
                issuerCert, eeCert.SerialNumber);

            if (!id.SerialNumber.Equals(certificateId.SerialNumber))
            {
                throw new Exception("Nieprawidłowy identyfikator certyfikatu w odpowiedzi");
            }

            if (!Arrays.AreEqual(id.GetIssuerNameHash(), certificateId.GetIssuerNameHash()))
            {
                throw new Exception("Nieprawidłowy dostawca certyfikatu w odpowiedzi");
            }
        }

        private static void ValidateResponseValidity(SingleResp single)
        {
            DateTime now = DateTime.UtcNow;
            DateTime? nextUpdate = single.NextUpdate;
            if (nextUpdate.HasValue && nextUpdate.Value.ToUniversalTime() < now)
            {
                throw new Exception("Odpowiedź OCSP jest nieaktualna");
            }
        }

        private static OcspReq GenerateOcspRequest(Org.BouncyCastle.X509.X509Certificate issuerCert, BigInteger serialNumber)
        {
            return GenerateOcspRequest(new CertificateID(new AlgorithmIdentifier(OiwObjectIdentifiers.IdSha1, DerNull.Instance), issuerCert, serialNumber));
        }

        private static OcspReq GenerateOcspRequest(CertificateID id)
        {
            // Create the surrounding types.
            OcspReqGenerator ocspGen = new OcspReqGenerator();
            ocspGen.AddRequest(id);

            IList<DerObjectIdentifier> oids = new List<DerObjectIdentifier>();
            IDictionary<DerObjectIdentifier, Org.BouncyCastle.Asn1.X509.X509Extension> values = new Dictionary<DerObjectIdentifier, Org.BouncyCastle.Asn1.X509.X509Extension>();
            //
            // add the extension
            //
            oids.Add(OcspObjectIdentifiers.PkixOcspNonce);

            byte[] nonce = SecureRandom.GetNextBytes(new SecureRandom(), 16);
            DerOctetString nonceValue = new DerOctetString(new DerOctetString(nonce));
            values.Add(OcspObjectIdentifiers.PkixOcspNonce, new Org.BouncyCastle.Asn1.X509.X509Extension(false, nonceValue));

            ocspGen.SetRequestExtensions(new X509Extensions(oids, values));

            return ocspGen.Generate();
        }

        /// <summary>
        /// Szyfrowanie danych.
        /// </summary>
        /// <param name="dataToEncrypt">Dane, które mają być zaszyfrowane.</param>
        /// <param name="publicKeyParameters">Parametry publicznego klucza szyfrującego.</param>
        /// <param name="algorithm">Algorytm szyfrowania, CipherAlgorithms.RSAES_PKCS1_V1_5 lub CipherAlgorithms.RSA_OAEP_256.</param>
        /// <returns>Zaszyfrowane dane.</returns>        
        public static byte[] EncryptData(byte[] dataToEncrypt, Org.BouncyCastle.Crypto.ICipherParameters publicKeyParameters, string algorithm)
        {
            var cipher = GetCipherByAlgorithm(algorithm);
            cipher.Init(true, publicKeyParameters);
            return cipher.ProcessBlock(dataToEncrypt, 0, dataToEncrypt.Length);
        }

        /// <summary>
        /// Dobieranie implementacji szyfru do wskazanego algorytmu.
        /// </summary>
        /// <param name="algorithm">Nazwa algorytmu.</param>
        /// <returns>Implementacja szyfru.</returns>
        private static IAsymmetricBlockCipher GetCipherByAlgorithm(string algorithm)
        {
            switch (algorithm)
            {
                case CipherAlgorithms.RSAES_PKCS1_V1_5: return new Pkcs1Encoding(new RsaEngine());
                case CipherAlgorithms.RSA_OAEP_256: return new OaepEncoding(new RsaEngine(), new Sha256Digest());
                default: throw new Exception("Brak obsługi dla wskazanego algorytmu szyfrowania.");
            }
        }
    }
}
