/*
 * Loads a TLS client certificate from raw bytes and a password, sends one syslog message over TLS,
 * and returns the server's reply. Failures come back as false with errorDesc set instead of as
 * exceptions: TLSSysLogException keeps only its message, and any other exception is reported with
 * its full ToString.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public static class P1EDMService
    {
        static Logger logger = Logger.GetInstance(Config.Instance);

        public static Boolean SendATNA(String uri, Int32 port, Byte[] tlsCertRaw, String tlsCertPassword, Int32 timeout, String message, out String errorDesc, out String response)
        {
            response = errorDesc = null;

            try
            {
                logger.WriteInfo("Wczytywanie certyfikatu TLS");
                var cert = CertificateHelper.GetCert(tlsCertRaw, tlsCertPassword, ref errorDesc, true);

                // errorDesc goes to GetCert by ref, so returning here keeps whatever description
                // GetCert wrote.
                if (cert == null)
                {
                    return false;
                }

                logger.WriteInfo("Zakończenie wczytywania certyfikatów");

                // port and timeout are passed to TLSSysLog unchanged.
                TLSSysLog syslog = new TLSSysLog(cert, uri, port, timeout);
                response = syslog.SendAndReceive(message);

                return true;
            }
            catch (TLSSysLogException ex)
            {
                errorDesc = $"Wystąpił błąd podczas wysyłania ATNA - {ex.Message}";
                return false;
            }
            catch (Exception ex)
            {
                errorDesc = String.Format("Wystąpił nieoczekiwany błąd podczas wysyłania ATNA: '{0}'", ex.ToString());
                return false;
            }
        }
    }
}
