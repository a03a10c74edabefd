using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public class ExportP1EDM
    {
        static Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Wysyła do serwera ATNA komunikat w formacie syslog, podając jako argument log w postaci jak dla <see cref="ATNAService.SendAndReceive(string)"/>
        /// </summary>
        /// <param name="uri">Adres serwera, musi zawierać protokuł, np. https://203.0.113.10</param>
        /// <param name="port">Port serwera</param>
        /// <param name="tlsCertBase64">Certyfikat w Base64, jeżeli jest to plik .pfx/.p12, to zostanie użyty klucz prywatny certyfikatu</param>
        /// <param name="tlsCertPassword">Hasło do certyfikatu</param>
        /// <param name="timeout">Timeout połączenia</param>
        /// <param name="message">Log do przekazania</param>
        /// <param name="errorDesc">Komunikat błędu</param>
        /// <param name="response">Odpowiedź serwera po wysłaniu komunikatu</param>
        /// <returns>Czy komunikat został wysłany i przyjęty do przetwarzania na serwerze</returns>
        [DllExport(CallingConvention = CallingConvention.Winapi)]
        public static Boolean SendATNALog(
            [MarshalAs(UnmanagedType.LPWStr)] String uri,
            Int32 port,
            [MarshalAs(UnmanagedType.LPWStr)] String tlsCertBase64,
            [MarshalAs(UnmanagedType.LPWStr)] String tlsCertPassword,
            Int32 timeout,
            [MarshalAs(UnmanagedType.LPWStr)] String message,
            [MarshalAs(UnmanagedType.LPWStr)] out String errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)] out String response)
        {
            logger.WriteFuncIn("P1EDMWyslijATNA");
            response = null;

            if (!ValidateSendATNALogParams(uri, port, tlsCertBase64, tlsCertPassword, timeout, message, out errorDesc))
                return false;

            byte[] tlsCert = Convert.FromBase64String(tlsCertBase64);

            logger.WriteInParam("uri", uri);
            logger.WriteInParam("port", port);
            logger.WriteInParamAsSHA256("tlsCertBase64", tlsCertBase64);
            logger.WriteInParamAsSHA256("tlsCertPassword", tlsCertPassword);
            logger.WriteInParam("timeout", timeout);
            logger.WriteInParam("message", message);

            Boolean returnValue = P1EDMService.SendATNA(uri, port, tlsCert, tlsCertPassword, timeout, message, out errorDesc, out response);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("response", response);
            logger.WriteFuncOut("P1EDMWyslijATNA", returnValue);

            return returnValue;
        }

        private static Boolean ValidateSendATNALogParams(String uri, Int32 port, String tlsCertBase64, String tlsCertPassword,
            Int32 timeout, String message, out String errorDesc)
        {
            errorDesc = null;

            List<String> incorrectParamsNames = new List<String>();
            if (!Utils.HasValue(uri, true))
                incorrectParamsNames.Add(nameof(uri));

            if (port <= 0)
                incorrectParamsNames.Add(nameof(port) + " (wartość musi być większa od zera)");

            if (!Utils.HasValue(tlsCertBase64, true))
                incorrectParamsNames.Add(nameof(tlsCertBase64));

            if (!Utils.HasValue(tlsCertPassword, true))
                incorrectParamsNames.Add(nameof(tlsCertPassword));

            if (timeout <= 0)
                incorrectParamsNames.Add(nameof(timeout) + " (wartość musi być większa od zera)");

            if (!Utils.HasValue(message, true))
                incorrectParamsNames.Add(nameof(message));

            if (incorrectParamsNames.AnyLazy())
            {
                errorDesc = "Nieprawidłowa wartość parametrów: " + String.Join(", ", incorrectParamsNames);
                return false;
            }

            return true;
        }
    }
}
