using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public class ExportP1EDM
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);


        /// <summary>
        /// Metoda wysyłająca i odbierająca wiadomości do rejestru logów ATNA
        /// </summary>
        /// <param name="uri">Uri / domena lub adres IP serwera</param>
        /// <param name="port">Port docelowy</param>
        /// <param name="tlsCertBase64">Certyfikat TLS w formacie Base64</param>
        /// <param name="tlsCertPassword">Hasło do certyfikatu TLS</param>
        /// <param name="timeout">Czas timeout</param>
        /// <param name="message">Treść wiaomości do wysłania</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="response">(zwracany parametr) Odpowiedź z serwera</param>
        /// <returns>
        /// true - w przypadku powodzenia wysłania
        /// false - w przypadku błędu wysyłania, patrz errorDesc
        /// </returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static bool SendATNALog([MarshalAs(UnmanagedType.LPWStr)]string uri, int port, [MarshalAs(UnmanagedType.LPWStr)]string tlsCertBase64, [MarshalAs(UnmanagedType.LPWStr)]string tlsCertPassword, int timeout, [MarshalAs(UnmanagedType.LPWStr)]string message, [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string response)
        {
            logger.WriteFuncIn("P1EDMWyslijATNA");

            response = null;
            if (!ValidateSendATNALogParams(uri, port, tlsCertBase64, tlsCertPassword, timeout, message, out errorDesc))
            {
                return false;
            }

            byte[] tlsCertRaw = System.Convert.FromBase64String(tlsCertBase64);
            logger.WriteInParam("uri", uri);
            logger.WriteInParam("port", port);
            logger.WriteInParamAsSHA256("tlsCertBase64", tlsCertBase64);
            logger.WriteInParamAsSHA256("tlsCertPassword", tlsCertPassword);
            logger.WriteInParam("timeout", timeout);
            logger.WriteInParam("message", message);
            bool result = P1EDMService.SendATNA(uri, port, tlsCertRaw, tlsCertPassword, timeout, message, out errorDesc, out response);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("response", response);
            logger.WriteFuncOut("P1EDMWyslijATNA", result);
            return result;
        }

        private static bool ValidateSendATNALogParams(string uri, int port, string tlsCertBase64, string tlsCertPassword, int timeout, string message, out string errorDesc)
        {
            errorDesc = null;
            List<string> nameList = new List<string>();
            if (!uri.HasValue()) nameList.Add("uri");
            if (port <= 0) nameList.Add("port (wartość musi być większa od zera)");
            if (!tlsCertBase64.HasValue()) nameList.Add("tlsCertBase64");
            if (!tlsCertPassword.HasValue()) nameList.Add("tlsCertPassword");
            if (timeout <= 0) nameList.Add("timeout (wartość musi być większa od zera)");
            if (!message.HasValue()) nameList.Add("message");

            if (nameList.AnyLazy())
            {
                errorDesc = "Nieprawidłowa wartość parametrów: " + string.Join(", ", nameList);
                return false;
            }

            return true;
        }
    }
}
