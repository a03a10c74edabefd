using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public static class CertificateExtensions
    {
        /// <summary>
        /// Returns an independent RSA copy of the private key. The key must be exportable and
        /// RSA-based.
        /// </summary>
        public static RSACryptoServiceProvider GetPrivateKey(this X509Certificate2 cert)
        {
            var rsaPriv = cert.PrivateKey as RSACryptoServiceProvider;
            var rsaPriv2 = new RSACryptoServiceProvider();
            rsaPriv2.ImportParameters(rsaPriv.ExportParameters(true));

            return rsaPriv2;
        }

        /// <summary>
        /// Fills only the addresses that are still empty and takes the first URL from each
        /// extension. The OIDs are Authority Information Access, used for OCSP, and CRL
        /// Distribution Points.
        /// </summary>
        public static void GetOCSPAndCRL(this X509Certificate2 certificate, ref string ocspAddress, ref string crlAddress)
        {
            var enumerator = certificate.Extensions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current != null)
                {
                    if (enumerator.Current.Oid.Value == "1.3.6.1.5.5.7.1.1" && string.IsNullOrEmpty(ocspAddress))
                    {
                        List<string> ocspUrls = BouncyCastleHelper.GetOCSPUrl(enumerator.Current.RawData);
                        if (Utils.AnyLazy(ocspUrls))
                            ocspAddress = ocspUrls.First();
                    }
                    else if (string.IsNullOrEmpty(crlAddress) && enumerator.Current.Oid.Value == "2.5.29.31" && string.IsNullOrEmpty(crlAddress))
                    {
                        List<string> crlUrls = BouncyCastleHelper.GetCrlUrl(enumerator.Current.RawData);
                        if (Utils.AnyLazy(crlUrls))
                            crlAddress = crlUrls.First();
                    }
                }
            }
        }
    }
}
