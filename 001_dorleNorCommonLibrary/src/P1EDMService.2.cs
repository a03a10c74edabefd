using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public static class P1EDMService
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        public static bool SendATNA(string uri, int port, byte[] tlsCertRaw, string tlsCertPassword, int timeout, string message, out string errorDesc, out string response)
        {
            response = errorDesc = null;
            try
            {
                logger.WriteInfo("Wczytywanie certyfikatu TLS");
                X509Certificate2 tlsCert = CertificateHelper.GetCert(tlsCertRaw, tlsCertPassword, ref errorDesc, true);
                if (tlsCert == null)
                {
                    return false;
                }
                logger.WriteInfo("Zakończenie wczytywania certyfikatów");

                var tlsSysLog = new TLSSysLog(tlsCert, uri, port, timeout);
                response = tlsSysLog.SendAndReceive(message);

                return true;
            }
            catch (TLSSysLogException exc)
            {
                errorDesc = "Wystąpił błąd podczas wysyłania ATNA - " + exc.Message;
            }
            catch(System.Exception exc)
            {
                errorDesc = $"Wystąpił nieoczekiwany błąd podczas wysyłania ATNA: '{exc}'";
            }
            return false;
        }
    }
}
