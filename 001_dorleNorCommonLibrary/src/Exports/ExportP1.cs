/*
 * Exposes token download for the P1 service as one static call. It first checks the required
 * inputs with DownloadTokenValidInParams. If any are missing or out of range, it returns false,
 * with errorDesc naming every bad parameter and no service call made. Otherwise it converts the
 * text inputs with Utils.Ansi2Utf8 and decodes both base64 certificates to bytes. It logs the
 * inputs, with certificates and passwords hashed, and calls ZMService.DownloadZMToken. Finally it
 * converts the returned token and errorDesc back with Utils.Uft82Ansi.
 */
using System.Collections.Generic;
using System.Linq;

namespace dorleNor.Common.Library.Exports
{
    /// <summary>
    /// Klasa eksportująca metody dla usług P1
    /// </summary>
    public class ExportP1
    {
        /// <summary>
        /// A single logger, built from Config.Instance when the type is initialised, is shared by
        /// every call to this class.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Pobranie tokenu z systemu ewu usługi P1
        /// </summary>
        /// <param name="uri">Adres URL usługi P1</param>
        /// <param name="tlsCertBase64">Certyfikat klienta uwierzytelniany w ramach protokołu TLS1.2</param>
        /// <param name="tlsCertPassword">Hasło do certyfikatu klienta uwierzytelnianego w ramach protokołu TLS1.2</param>
        /// <param name="wssCertBase64">Certyfikat do podpisu pliku JWT</param>
        /// <param name="wssCertPassword">Hasło do certyfikatu do podpisu pliku JWT</param>
        /// <param name="scope">Zakres danych</param>
        /// <param name="iss">Identyfikator wstawiający token</param>
        /// <param name="childOrganization">Identyfikator organizacji</param>
        /// <param name="exp">Wygaśnięcie tokenu w minutach</param>
        /// <param name="userId">Pesel użytkownika</param>
        /// <param name="con">Identyfikator konfiguracji</param>
        /// <param name="userRole">Opis roli użytkownika</param>
        /// <param name="purpose">Cel wstawienia tokenu</param>
        /// <param name="regon">REGON</param>
        /// <param name="resCode1">Kod zasobu 1</param>
        /// <param name="resCode5">Kod zasobu 5</param>
        /// <param name="resCode7">Kod zasobu 7</param>
        /// <param name="timeout">Czas odpowiedzi akcji</param>
        public static bool DownloadToken(
            string uri,
            string tlsCertBase64, string tlsCertPassword,
            string wssCertBase64, string wssCertPassword,
            string scope, string iss, string childOrganization, int exp,
            string userId, string con, string userRole, string purpose,
            string regon, string resCode1, string resCode5, string resCode7,
            int timeout, out string errorDesc, out string token, out string expirationTime)
        {
            logger.WriteFuncIn("PobierzToken");

            // Clearing the outputs first means a validation failure returns empty token and
            // expirationTime; errorDesc is always set by the validator.
            token = expirationTime = string.Empty;

            if (!DownloadTokenValidInParams(uri, tlsCertBase64, tlsCertPassword, wssCertBase64, wssCertPassword,
                scope, iss, exp, userId, userRole, purpose, timeout, out errorDesc))
            {
                return false;
            }

            // Conversion runs only after validation, so the checks see the strings as the caller
            // passed them. regon and resCode1, resCode5 and resCode7 are forwarded without
            // conversion.
            uri = Utils.Ansi2Utf8(uri);
            tlsCertBase64 = Utils.Ansi2Utf8(tlsCertBase64);
            // Validation only checks that the certificate text is present. Text that is not valid
            // base64 makes Convert.FromBase64String throw a FormatException here, before any
            // logging of the inputs.
            var tlsCert = System.Convert.FromBase64String(tlsCertBase64);
            tlsCertPassword = Utils.Ansi2Utf8(tlsCertPassword);
            wssCertBase64 = Utils.Ansi2Utf8(wssCertBase64);
            var wssCert = System.Convert.FromBase64String(wssCertBase64);
            wssCertPassword = Utils.Ansi2Utf8(wssCertPassword);
            scope = Utils.Ansi2Utf8(scope);
            iss = Utils.Ansi2Utf8(iss);
            childOrganization = Utils.Ansi2Utf8(childOrganization);
            userId = Utils.Ansi2Utf8(userId);
            con = Utils.Ansi2Utf8(con);
            userRole = Utils.Ansi2Utf8(userRole);
            purpose = Utils.Ansi2Utf8(purpose);

            logger.WriteInParam("uri", uri);
            // Certificates and passwords are written as SHA-256 values, so they can be matched
            // across log entries without their content appearing in the log.
            logger.WriteInParamAsSHA256("tlsCertBase64", tlsCertBase64);
            logger.WriteInParamAsSHA256("tlsCertPassword", tlsCertPassword);
            logger.WriteInParamAsSHA256("wssCertBase64", wssCertBase64);
            logger.WriteInParamAsSHA256("wssCertPassword", wssCertPassword);
            logger.WriteInParam("scope", scope);
            logger.WriteInParam("iss", iss);
            logger.WriteInParam("childOrganization", childOrganization);
            logger.WriteInParam("userId", userId);
            logger.WriteInParam("con", con);
            logger.WriteInParam("userRole", userRole);
            logger.WriteInParam("purpose", purpose);
            logger.WriteInParam("regon", regon);
            logger.WriteInParam("resCode1", resCode1);
            logger.WriteInParam("resCode5", resCode5);
            logger.WriteInParam("resCode7", resCode7);
            logger.WriteInParam("timeout", timeout);

            // The result, errorDesc, token and expirationTime all come from ZMService as returned.
            var result = ZMService.DownloadZMToken(uri, tlsCert, tlsCertPassword,
                wssCert, wssCertPassword,
                scope, iss, childOrganization, exp, userId, con,
                userRole, purpose, regon, resCode1, resCode5, resCode7,
                timeout, out errorDesc, out token, out expirationTime);

            logger.WriteOutParam("errorDesc", errorDesc);
            // Logging happens before the conversion back, so the log holds the UTF-8 forms. The
            // token appears only as its SHA-256 value.
            logger.WriteOutParamAsSHA256("token", token);

            // Only token and errorDesc are converted back; expirationTime is returned as the
            // service gave it.
            token = Utils.Uft82Ansi(token);
            errorDesc = Utils.Uft82Ansi(errorDesc);

            logger.WriteFuncOut("PobierzToken", result);
            return result;
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, collecting the name of each
        /// bad parameter. For example, an empty uri with exp = 0 gives "Nieprawidłowa wartość
        /// parametrów: uri, exp (dozwolone wartości od 1 do 60)".
        /// </summary>
        private static bool DownloadTokenValidInParams(
            string uri,
            string tlsCertBase64, string tlsCertPassword,
            string wssCertBase64, string wssCertPassword,
            string scope, string iss, int exp,
            string userId, string userRole, string purpose,
            int timeout, out string errorDesc)
        {
            errorDesc = string.Empty;
            var errors = new List<string>();

            if (!Utils.HasValue(uri, true))
            {
                errors.Add("uri");
            }

            if (!Utils.HasValue(tlsCertBase64, true))
            {
                errors.Add("tlsCertBase64");
            }

            if (!Utils.HasValue(tlsCertPassword, true))
            {
                errors.Add("tlsCertPassword");
            }

            if (!Utils.HasValue(wssCertBase64, true))
            {
                errors.Add("wssCertBase64");
            }

            if (!Utils.HasValue(wssCertPassword, true))
            {
                errors.Add("wssCertPassword");
            }

            if (!Utils.HasValue(scope, true))
            {
                errors.Add("scope");
            }

            if (!Utils.HasValue(iss, true))
            {
                errors.Add("iss");
            }

            // The range is inclusive: exp = 1 and exp = 60 pass, while 0 or 61 fail.
            if (exp < 1 || exp > 60)
            {
                errors.Add("exp (dozwolone wartości od 1 do 60)");
            }

            if (!Utils.HasValue(userId, true))
            {
                errors.Add("userId");
            }

            if (!Utils.HasValue(userRole, true))
            {
                errors.Add("userRole");
            }

            // Zero counts as invalid, just like negative values.
            if (timeout <= 0)
            {
                errors.Add("timeout (wartość musi być większa od zera)");
            }

            // childOrganization, con, regon and the resource codes are not checked, so empty
            // values for them pass through to the service.
            if (Utils.AnyLazy(errors))
            {
                errorDesc = "Nieprawidłowa wartość parametrów: " + string.Join(", ", errors);
                return false;
            }

            return true;
        }
    }
}
