using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace dorleNor.Common.Library
{
    public static class BouncyCastleHelper
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
        public const string AIA_OID = "1.3.6.1.5.5.7.1.1";
        public const string OCSP_OID = "1.3.6.1.5.5.7.48.1";
        public const string CRL_OID = "2.5.29.31";
        /// <summary>
        /// Value in seconds, as noted alongside.
        /// </summary>
        public const int CrlServerTimeout = 60; //w sekundach

        /// <summary>
        /// Reads the CRL distribution points extension and returns every URI found in a full-name
        /// point. Returns null if the stream is empty, an empty list if no URI is present, and
        /// throws with a wrapped cause on malformed data.
        /// </summary>
        public static List<string> GetCrlUrl(byte[] extData)
        {
            //punkt dystrybucji OID=2.5.29.31 (lista CRL)
            List<string> retUrls = new List<string>();

            try
            {
                Asn1InputStream asn1Input = new Asn1InputStream(extData);
                Asn1Object extv = asn1Input.ReadObject();
                if (extv == null)
                    return null;

                //punkty dystrybucji
                CrlDistPoint crlDp = CrlDistPoint.GetInstance(extv);

                foreach (DistributionPoint dp in crlDp.GetDistributionPoints())
                {
                    DistributionPointName dpn = dp.DistributionPointName;
                    // we only interested in URIs. 
                    if (dpn != null)
                    {
                        // Points given relative to the CRL issuer (NameRelativeToCrlIssuer) hold
                        // no URI and are skipped.
                        if (dpn.PointType == DistributionPointName.FullName)
                        {
                            var generalNames = GeneralNames.GetInstance(dpn.Name).GetNames();
                            for (int idx = 0; idx < generalNames.Length; idx++)
                            {
                                // Jeden punkt dystrybucji może zawierać wiele adresów
                                if (generalNames[idx].TagNo == GeneralName.UniformResourceIdentifier)
                                {
                                    string uri = DerIA5String.GetInstance(generalNames[idx].Name).GetString();
                                    retUrls.Add(uri);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas parsowania punktów dystrybucji listy CRL.", ex);
            }

            return retUrls;
        }

        public static Org.BouncyCastle.X509.X509Certificate ConvertToBouncyCastleCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {            
            return DotNetUtilities.FromX509Certificate(certificate);
        }
        /// <summary>
        /// Sprawdza za pomocą listy CRL czy certyfikat został unieważniony
        /// </summary>
        /// <param name="serialNumber">Numer seryjny certyfikatu</param>
        /// <param name="crlUrl">Url listy CRL</param>
        /// <returns>Status certyfikatu</returns>
        public static CertificateStatusTypes CheckWithCrl(byte[] serialNumber, string crlUrl)
        {
            X509Crl eeCrl = CertificatesApiClient.GetCrl(crlUrl);
            // If the CRL cannot be fetched, the result is Unknown rather than an error.
            if (eeCrl == null)
                return CertificateStatusTypes.Unknown;

            // The serial number bytes are read as a big-endian two's-complement value. A leading
            // byte of 0x80 or higher without a 0x00 prefix becomes negative and will not match.
            BigInteger number = new BigInteger(serialNumber);
            if (eeCrl.GetRevokedCertificate(number) == null)
                return CertificateStatusTypes.Good;

            return CertificateStatusTypes.Revoked;
        }

        /// <summary>
        /// Sprawdza za pomocą OCSP czy certyfikat jest aktualny
        /// </summary>
        /// <param name="certificate">Certyfikat</param>
        /// <param name="issuerCert">Certyfiak wystawcy</param>
        /// <param name="ocspUrl">Url</param>
        public static CertificateStatusTypes CheckWithOcsp(X509Certificate certificate, X509Certificate issuerCert, string ocspUrl)
        {
            if (string.IsNullOrEmpty(ocspUrl))
                throw new Exception("Brak adresu URL usługi OCSP.");

            OcspReq request = GenerateOcspRequest(issuerCert, certificate.SerialNumber);
            var requestBybyte = request.GetEncoded();

            logger.WriteInfo("Żądanie OCSP: " + Convert.ToBase64String(requestBybyte));

            byte[] binaryResp = CertificatesApiClient.PostOcsp(requestBybyte, ocspUrl);
            return ProcessOcspResponse(certificate, issuerCert, binaryResp);
        }

        private static CertificateStatusTypes ProcessOcspResponse(X509Certificate eeCert, X509Certificate issuerCert, byte[] binaryResp)
        {
            OcspResp ocspResp = new OcspResp(binaryResp);

            CertificateStatusTypes result = CertificateStatusTypes.Unknown;
            // Status 0 is "successful". Any other OCSP status, such as tryLater or unauthorized,
            // throws.
            if (ocspResp.Status == 0)
            { //OK
                BasicOcspResp or = (BasicOcspResp)ocspResp.GetResponseObject();

                // check if response is genuine
                ValidateResponse(or, issuerCert);

                // find the certificate serialNumber we where looking for in the response 
                // if it exists
                if (or.Responses.Length == 1)
                {                    
                    SingleResp singleResp = or.Responses[0];
                    ValidateCertificateId(issuerCert, eeCert, singleResp.GetCertID());
                    // check the status of our certificate serialNumber
                    object certStatus = singleResp.GetCertStatus();
                    // BouncyCastle reports Good as the CertificateStatus.Good reference (null), so
                    // reference equality is correct here.
                    if (certStatus == CertificateStatus.Good)
                    {
                        result = CertificateStatusTypes.Good;
                    }
                    else if (certStatus is RevokedStatus)
                    {
                        result = CertificateStatusTypes.Revoked;
                    }
                    else if (certStatus is UnknownStatus)
                    {
                        result = CertificateStatusTypes.Unknown;
                    }
                }
            }
            else
            {
                throw new Exception("Nieznany status '" + ocspResp.Status + "'.");
            }
            return result;
        }

        private static void ValidateResponse(BasicOcspResp or, X509Certificate issuerCert)
        {
            ValidateResponseSignature(or);
            // The signer must be the first embedded certificate. It must be issued under the
            // subject of the certificate's issuer and pass the trust chain check. A missing
            // certificate array is caught earlier by ValidateResponseSignature.
            ValidateSignerAuthorization(issuerCert, or.GetCerts()[0]);
        }

        private static void ValidateSignerAuthorization(X509Certificate issuerCert, X509Certificate signerCert)
        {
            if (!issuerCert.SubjectDN.Equivalent(signerCert.IssuerDN) || !CertificateHelper.CheckTrustCert(new System.Security.Cryptography.X509Certificates.X509Certificate2(issuerCert.GetEncoded()), new System.Security.Cryptography.X509Certificates.X509Certificate2(signerCert.GetEncoded()), System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag))
            {
                throw new Exception("Nieprawidłowy sygnatariusz OCSP");
            }
        }

        private static void ValidateResponseSignature(BasicOcspResp or)
        {
            X509Certificate[] arr = or.GetCerts();
            if (!arr.AnyLazy())
                throw new Exception("Brak certyfikatu w odpowiedzi OCSP");

            logger.WriteInfo("Certyfikat z odpowiedzi OCSP: " + Convert.ToBase64String(arr.First().GetEncoded()));

            // Only the first embedded certificate is used to verify the signature. Other
            // certificates in the response are ignored.
            if (!or.Verify(arr.First().GetPublicKey()))  //certyfikat od CA operatora OCSP
                throw new Exception("Nieprawidłowy podpis odpowiedzi OCSP");
        }

        private static void ValidateCertificateId(X509Certificate issuerCert, X509Certificate eeCert, CertificateID certificateId)
        {
            // The expected ID is rebuilt with SHA-1, the hash used in the request, so the issuer
            // name hashes can be compared. The issuer key hash is not compared.
            CertificateID idOfExpectedCertificate = new CertificateID(CertificateID.HashSha1, issuerCert, eeCert.SerialNumber);

            if (!idOfExpectedCertificate.SerialNumber.Equals(certificateId.SerialNumber))
            {
                throw new Exception("Nieprawidłowy identyfikator certyfikatu w odpowiedzi");
            }

            if (!Arrays.AreEqual(idOfExpectedCertificate.GetIssuerNameHash(), certificateId.GetIssuerNameHash()))
            {
                throw new Exception("Nieprawidłowy dostawca certyfikatu w odpowiedzi");
            }
        }
        private static OcspReq GenerateOcspRequest(X509Certificate issuerCert, BigInteger serialNumber)
        {
            return GenerateOcspRequest(new CertificateID(CertificateID.HashSha1, issuerCert, serialNumber));
        }

        private static OcspReq GenerateOcspRequest(CertificateID id)
        {
            OcspReqGenerator ocspRequestGenerator = new OcspReqGenerator();

            ocspRequestGenerator.AddRequest(id);

            ArrayList oids = new ArrayList();
            Hashtable values = new Hashtable();

            oids.Add(OcspObjectIdentifiers.PkixOcsp);
            // Adds a non-critical request extension under the PkixOcsp OID, with a value that is
            // an octet string wrapped inside another octet string.
            Asn1OctetString extv = new DerOctetString(new DerOctetString(new byte[] { 1, 3, 6, 1, 5, 5, 7, 48, 1, 1 }));

            values.Add(OcspObjectIdentifiers.PkixOcsp, new X509Extension(false, extv));

            ocspRequestGenerator.SetRequestExtensions(new X509Extensions(oids, values));

            OcspReq request = ocspRequestGenerator.Generate();
            return request;
        }
    }
}
