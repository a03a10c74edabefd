using System;
using System.IO;
using System.Net;
using Org.BouncyCastle.X509;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Pobieranie list CRL i odpytywanie usług OCSP po HTTP.
    /// </summary>
    internal static class CertificatesApiClient
    {
        /// <summary>
        /// Pobiera listę CRL; gdy nie można jej pobrać lub odczytać, zwraca null.
        /// </summary>
        public static X509Crl GetCrl(string crlUrl)
        {
            try
            {
                return new X509CrlParser().ReadCrl(Send(crlUrl, null));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Wysyła żądanie OCSP i zwraca odpowiedź serwera.
        /// </summary>
        public static byte[] PostOcsp(byte[] ocspRequest, string ocspUrl)
        {
            return Send(ocspUrl, ocspRequest);
        }

        private static byte[] Send(string url, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = BouncyCastleHelper.CrlServerTimeout * 1000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/ocsp-request";
                request.Accept = "application/ocsp-response";
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
