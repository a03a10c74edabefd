/*
 * Exposes the signing operations of SimplySignProxy, plus one Xades check, as static methods
 * shaped for calls from native code: strings are marshalled as LPWStr, and byte arrays are sized
 * by a separate int parameter. Every method runs the same sequence: log the entry, log the inputs,
 * call the proxy, log the outputs, log the exit with the boolean, and return that boolean. Inputs
 * such as tokens, PINs and PEM text go through the SHA-256 logging variant instead of being
 * written plainly. Most operations come in pairs: one takes clientId, username and token, and the
 * other takes an apiToken already obtained from SimplySignGetApiTokenExport. The only state they
 * share is the static logger.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;


namespace dorleNor.Common.Library
{
    /// <summary>
    /// Has no instance members, so callers use it only through its static methods, each of which is
    /// independent of the others apart from logging.
    /// </summary>
    public class ExportSimplySign
    {
        /// <summary>
        /// Created once when the class is first used, from Config.Instance, and shared by every
        /// method, so all calls write to the same log.
        /// </summary>
        static Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Obtains an API token that the ApiToken variants below take as input, together with its
        /// lifetime in expiresIn, passed through from the proxy unchanged. This is the only method
        /// without MarshalAs attributes, and the only one that converts text: inputs go from ANSI
        /// to UTF-8 before use, and the error text and token go back to ANSI after logging. The
        /// boolean comes straight from SimplySignProxy.GetToken.
        /// </summary>
        public static bool SimplySignGetApiTokenExport(bool prodConfig, string clientId, string username, string token, out string errorDesc, out string apiToken, out int expiresIn)
        {
            // The log label differs from the method name; the same label is passed to WriteFuncOut
            // at the end, so entry and exit lines in the log match.
            logger.WriteFuncIn("SimplySignPobierzApiToken");

            // Conversion happens before logging and before the proxy call, so both the log and the
            // proxy see the UTF-8 form of each input.
            clientId = clientId.Ansi2Utf8();
            username = username.Ansi2Utf8();
            token = token.Ansi2Utf8();

            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);

            bool bResult;

            bResult = SimplySignProxy.GetToken(prodConfig, clientId, username, token, out errorDesc, out apiToken, out expiresIn);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // Masks the token in the log only when one exists. A null or empty token is logged as
            // it is, so a failed call shows the empty value, while any real token, for example a
            // 40-character string, is logged as "***".
            logger.WriteOutParam(nameof(apiToken), string.IsNullOrEmpty(apiToken) ? apiToken : "***");
            logger.WriteOutParam(nameof(expiresIn), expiresIn);

            // Runs after the output logging, so the log holds the UTF-8 text while the caller
            // receives the ANSI-converted text.
            errorDesc = errorDesc.Uft82Ansi();
            apiToken = apiToken.Uft82Ansi();

            logger.WriteFuncOut("SimplySignPobierzApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// Returns the user's certificates as one JSON array in result, with onlyActive passed
        /// through to the proxy as a filter flag. When the proxy yields no list or an empty one,
        /// result stays null. Success is judged only by errorDesc, not by whether certificates were
        /// found.
        /// </summary>
        public static bool SimplySignGetCertsExport(bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, bool onlyActive, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string result)
        {
            // An out parameter must be assigned on every path; starting at null makes the
            // no-certificate case return null rather than an empty JSON array.
            result = null;

            logger.WriteFuncIn("SimplySignPobierzCertyfikaty");

            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParam(nameof(onlyActive), onlyActive);

            List<UserCerts> listCertificates = SimplySignProxy.GetAllUserCerts(prodConfig, clientId, username, token, onlyActive, out errorDesc);
            // A null list and a list with zero entries are handled alike: neither is serialized.
            if (listCertificates != null && listCertificates.Count > 0)
            {
                // Include writes properties that hold null as JSON null rather than dropping them,
                // so every UserCerts entry carries the same set of keys for the caller to parse.
                result = JsonConvert.SerializeObject(listCertificates, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                });
            }

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(result), result);

            // The proxy returns no boolean here, so success is derived from the error text. For
            // example, errorDesc "" with zero certificates gives true and a null result, while any
            // non-empty errorDesc gives false even if a list was serialized.
            bool bResult = string.IsNullOrEmpty(errorDesc);

            logger.WriteFuncOut("SimplySignPobierzCertyfikaty", bResult);

            return bResult;
        }

        /// <summary>
        /// Same flow as SimplySignGetCertsExport but authenticates with apiToken through the
        /// matching GetAllUserCerts overload, so no clientId or username is involved. The result is
        /// again null when there are no certificates, and success is again judged only by
        /// errorDesc.
        /// </summary>
        public static bool SimplySignGetCertsApiTokenExport(bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string apiToken, bool onlyActive, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string result)
        {
            result = null;

            logger.WriteFuncIn("SimplySignPobierzCertyfikatyApiToken");

            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(apiToken), apiToken);
            logger.WriteInParam(nameof(onlyActive), onlyActive);

            // Calls the GetAllUserCerts overload that takes the token alone in place of clientId,
            // username and token.
            List<UserCerts> listCertificates = SimplySignProxy.GetAllUserCerts(prodConfig, apiToken, onlyActive, out errorDesc);
            if (listCertificates != null && listCertificates.Count > 0)
            {
                result = JsonConvert.SerializeObject(listCertificates, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                });
            }

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(result), result);

            bool bResult = string.IsNullOrEmpty(errorDesc);

            logger.WriteFuncOut("SimplySignPobierzCertyfikatyApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// Signs the text in toSign through SimplySignProxy.SignDoc and hands back the proxy's
        /// xmlResult and boolean unchanged. The flags withVerifySign and returnOnlyDigitialSign,
        /// the card number and PIN, and config are only forwarded. pem goes to the proxy but has no
        /// log entry in this method.
        /// </summary>
        public static bool SimplySignSignDocExport([MarshalAs(UnmanagedType.LPWStr)] string toSign, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, bool returnOnlyDigitialSign, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("SimplySignPodpisz");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            // The card number is logged plainly, but the PIN goes through the SHA-256 variant.
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);
            logger.WriteInParam(nameof(returnOnlyDigitialSign), returnOnlyDigitialSign);

            bool bResult = SimplySignProxy.SignDoc(toSign, prodConfig, clientId, username, token, pem, config, cardNo, cardPin, withVerifySign, returnOnlyDigitialSign, out errorDesc, out xmlResult);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The whole signed result is written to the log, so log size grows with the size of
            // the signed document.
            logger.WriteOutParam(nameof(xmlResult), xmlResult);

            logger.WriteFuncOut("SimplySignPodpisz", bResult);

            return bResult;
        }

        /// <summary>
        /// Token-based twin of SimplySignSignDocExport, using the SignDoc overload without clientId
        /// and username. Here apiToken and pem are forwarded to the proxy without any log entry.
        /// </summary>
        public static bool SimplySignSignDocApiTokenExport([MarshalAs(UnmanagedType.LPWStr)] string toSign, bool prodConfig,[MarshalAs(UnmanagedType.LPWStr)] string apiToken, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, bool returnOnlyDigitialSign, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("SimplySignPodpiszApiToken");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);
            logger.WriteInParam(nameof(returnOnlyDigitialSign), returnOnlyDigitialSign);

            bool bResult = SimplySignProxy.SignDoc(toSign, prodConfig, apiToken, pem, config, cardNo, cardPin, withVerifySign, returnOnlyDigitialSign, out errorDesc, out xmlResult);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);

            logger.WriteFuncOut("SimplySignPodpiszApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// Passes a source path, a target path and an xpath to SimplySignProxy.SignXML, so the
        /// signed XML is handled by the proxy through those paths rather than returned. The caller
        /// gets back only the boolean and errorDesc.
        /// </summary>
        public static bool SimplySignSignXMLExport([MarshalAs(UnmanagedType.LPWStr)] string pathToSource, [MarshalAs(UnmanagedType.LPWStr)] string pathToTarget, [MarshalAs(UnmanagedType.LPWStr)] string xpath, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin,[MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignPodpiszXML");

            logger.WriteInParam(nameof(pathToSource), pathToSource);
            logger.WriteInParam(nameof(pathToTarget), pathToTarget);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);

            bool bResult = SimplySignProxy.SignXML(pathToSource, pathToTarget, xpath, prodConfig, clientId, username, token, pem, config, cardNo, cardPin, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            logger.WriteFuncOut("SimplySignPodpiszXML", bResult);

            return bResult;
        }

        /// <summary>
        /// Token-based twin of SimplySignSignXMLExport. The paths and xpath are logged plainly,
        /// while apiToken, pem and cardPin are logged through the SHA-256 variant.
        /// </summary>
        public static bool SimplySignSignXMLApiTokenExport([MarshalAs(UnmanagedType.LPWStr)] string pathToSource, [MarshalAs(UnmanagedType.LPWStr)] string pathToTarget, [MarshalAs(UnmanagedType.LPWStr)] string xpath, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string apiToken, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignPodpiszXMLApiToken");

            logger.WriteInParam(nameof(pathToSource), pathToSource);
            logger.WriteInParam(nameof(pathToTarget), pathToTarget);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(apiToken), apiToken);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);

            bool bResult = SimplySignProxy.SignXML(pathToSource, pathToTarget, xpath, prodConfig, apiToken, pem, config, cardNo, cardPin, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            logger.WriteFuncOut("SimplySignPodpiszXMLApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// In-memory counterpart of the path-based XML signing. It takes the document as the string
        /// toSign, takes an xpath for the proxy, and returns the signed text in xmlResult. Unlike
        /// SimplySignSignDocExport, it has no returnOnlyDigitialSign option.
        /// </summary>
        public static bool SimplySignSignXPathExport([MarshalAs(UnmanagedType.LPWStr)] string toSign, [MarshalAs(UnmanagedType.LPWStr)] string xpath, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("SimplySignPodpiszXPath");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);

            bool bResult = SimplySignProxy.SignDocXPath(toSign, xpath, prodConfig, clientId, username, token, pem, config, cardNo, cardPin, withVerifySign, out errorDesc, out xmlResult);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);

            logger.WriteFuncOut("SimplySignPodpiszXPath", bResult);

            return bResult;
        }

        /// <summary>
        /// Token-based twin of SimplySignSignXPathExport, calling the SignDocXPath overload that
        /// takes apiToken in place of clientId, username and token.
        /// </summary>
        public static bool SimplySignSignXPathApiTokenExport([MarshalAs(UnmanagedType.LPWStr)] string toSign, [MarshalAs(UnmanagedType.LPWStr)] string xpath, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string apiToken, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("SimplySignPodpiszXPathApiToken");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(apiToken), apiToken);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);

            bool bResult = SimplySignProxy.SignDocXPath(toSign, xpath, prodConfig, apiToken, pem, config, cardNo, cardPin, withVerifySign, out errorDesc, out xmlResult);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);

            logger.WriteFuncOut("SimplySignPodpiszXPathApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// Forwards the document and credentials to SimplySignProxy.GetUserDataFromSign and returns
        /// the certificate holder's fields it reports: serial numbers, names, PESEL, date of birth,
        /// gender and validity dates. gender is a plain char and is the only out value not written
        /// to the log.
        /// </summary>
        public static bool SimplySignGetUserDataSignedDocExport([MarshalAs(UnmanagedType.LPWStr)] string toSign, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumber, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumberSubject, [MarshalAs(UnmanagedType.LPWStr)] out string firstName, [MarshalAs(UnmanagedType.LPWStr)] out string lastName, [MarshalAs(UnmanagedType.LPWStr)] out string PESEL, [MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth, out char gender, [MarshalAs(UnmanagedType.LPWStr)] out string validFrom, [MarshalAs(UnmanagedType.LPWStr)] out string validTo, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignPobierzDaneZPodpisu");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);

            bool bResult = SimplySignProxy.GetUserDataFromSign(toSign, prodConfig, clientId, username, token, pem, config, cardNo, cardPin, withVerifySign, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam(nameof(serialNumber), serialNumber);
            logger.WriteOutParam(nameof(serialNumberSubject), serialNumberSubject);
            logger.WriteOutParam(nameof(firstName), firstName);
            logger.WriteOutParam(nameof(lastName), lastName);
            logger.WriteOutParam(nameof(PESEL), PESEL);
            logger.WriteOutParam(nameof(dateOfBirth), dateOfBirth);
            logger.WriteOutParam(nameof(validFrom), validFrom);
            logger.WriteOutParam(nameof(validTo), validTo);
            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            logger.WriteFuncOut("SimplySignPobierzDaneZPodpisu", bResult);

            return bResult;
        }

        /// <summary>
        /// Token-based twin of SimplySignGetUserDataSignedDocExport with the same out values and
        /// the same boolean pass-through.
        /// </summary>
        public static bool SimplySignGetUserDataSignedDocApiTokenExport([MarshalAs(UnmanagedType.LPWStr)] string toSign,  bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string apiToken, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string config, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, bool withVerifySign, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumber, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumberSubject, [MarshalAs(UnmanagedType.LPWStr)] out string firstName, [MarshalAs(UnmanagedType.LPWStr)] out string lastName, [MarshalAs(UnmanagedType.LPWStr)] out string PESEL, [MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth, out char gender, [MarshalAs(UnmanagedType.LPWStr)] out string validFrom, [MarshalAs(UnmanagedType.LPWStr)] out string validTo, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignPobierzDaneZPodpisuApiToken");

            logger.WriteInParam(nameof(toSign), toSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(apiToken), apiToken);
            logger.WriteInParamAsSHA256(nameof(pem), pem);
            logger.WriteInParam(nameof(config), config);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);

            bool bResult = SimplySignProxy.GetUserDataFromSign(toSign, prodConfig, apiToken, pem, config, cardNo, cardPin, withVerifySign, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam(nameof(serialNumber), serialNumber);
            logger.WriteOutParam(nameof(serialNumberSubject), serialNumberSubject);
            logger.WriteOutParam(nameof(firstName), firstName);
            logger.WriteOutParam(nameof(lastName), lastName);
            logger.WriteOutParam(nameof(PESEL), PESEL);
            logger.WriteOutParam(nameof(dateOfBirth), dateOfBirth);
            logger.WriteOutParam(nameof(validFrom), validFrom);
            logger.WriteOutParam(nameof(validTo), validTo);
            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            // This input is logged after the outputs, so in the log it appears among the out
            // values, just before the exit line, rather than with the other inputs.
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);

            logger.WriteFuncOut("SimplySignPobierzDaneZPodpisuApiToken", bResult);

            return bResult;
        }

        /// <summary>
        /// Reads the holder's fields from a PEM certificate alone, so no credentials, prodConfig or
        /// network configuration are involved. The boolean and all out values come from
        /// SimplySignProxy.GetUserData.
        /// </summary>
        public static bool SimplySignGetUserDataExport([MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumber, [MarshalAs(UnmanagedType.LPWStr)] out string serialNumberSubject, [MarshalAs(UnmanagedType.LPWStr)] out string firstName, [MarshalAs(UnmanagedType.LPWStr)] out string lastName, [MarshalAs(UnmanagedType.LPWStr)] out string PESEL, [MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth, out char gender, [MarshalAs(UnmanagedType.LPWStr)] out string validFrom, [MarshalAs(UnmanagedType.LPWStr)] out string validTo, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignPobierzDane");

            logger.WriteInParamAsSHA256(nameof(pem), pem);

            // The PEM string is turned into ASCII bytes before the call. PEM text is made of ASCII
            // characters, so the bytes keep it intact, but any character outside ASCII would be
            // replaced by '?'. A null pem would make GetBytes throw ArgumentNullException.
            bool bResult = SimplySignProxy.GetUserData(Encoding.ASCII.GetBytes(pem), out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);

            logger.WriteOutParam(nameof(serialNumber), serialNumber);
            logger.WriteOutParam(nameof(serialNumberSubject), serialNumberSubject);
            logger.WriteOutParam(nameof(firstName), firstName);
            logger.WriteOutParam(nameof(lastName), lastName);
            logger.WriteOutParam(nameof(PESEL), PESEL);
            logger.WriteOutParam(nameof(dateOfBirth), dateOfBirth);
            logger.WriteOutParam(nameof(validFrom), validFrom);
            logger.WriteOutParam(nameof(validTo), validTo);
            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            logger.WriteFuncOut("SimplySignPobierzDane", bResult);

            return bResult;
        }

        /// <summary>
        /// Checks a signed XML string with Xades.ValidationSign directly rather than through
        /// SimplySignProxy, so it needs no credentials or prodConfig. Failure details come back
        /// only in errorDesc.
        /// </summary>
        public static bool SimplySignVerifyExport([MarshalAs(UnmanagedType.LPWStr)] string xmlToCheck, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("SimplySignWeryfikujPodpis");

            logger.WriteInParam(nameof(xmlToCheck), xmlToCheck);

            bool bResult = Xades.ValidationSign(xmlToCheck, out errorDesc, true);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);

            logger.WriteFuncOut("SimplySignWeryfikujPodpis", bResult);

            return bResult;
        }

        /// <summary>
        /// Signs a PDF given as a byte array and returns the signed bytes. SizeParamIndex = 1 tells
        /// the marshaller to take the input array's length from size. SizeParamIndex = 11 points at
        /// resultSize, the twelfth parameter counting from zero (pdfToSign is 0, size is 1,
        /// pdfResult is 10), which the marshaller uses for the length of the returned array. size
        /// is not read in the method body itself.
        /// </summary>
        public static bool SimplySignSignPDFExport([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pdfToSign, int size, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string clientId, [MarshalAs(UnmanagedType.LPWStr)] string username, [MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] out byte[] pdfResult, out int resultSize)
        {
            logger.WriteFuncIn("SimplySignPodpiszPDF");

            // The whole PDF is logged as Base64, which is about four thirds of its byte length; a
            // 300 KB file adds roughly 400 KB to the log.
            logger.WriteInParamAsBase64(nameof(pdfToSign), pdfToSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParam(nameof(username), username);
            logger.WriteInParamAsSHA256(nameof(token), token);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);

            bool bResult = SimplySignProxy.SignPDF(pdfToSign, prodConfig, clientId, username, token, pem, cardNo, cardPin, out errorDesc, out pdfResult);

            // Gives the marshaller the element count for pdfResult. A 2048-byte signed PDF yields
            // 2048, and a null result from a failed call yields 0 rather than throwing.
            resultSize = pdfResult != null ? pdfResult.Length : 0;

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParamAsBase64(nameof(pdfResult), pdfResult);
            logger.WriteOutParam(nameof(resultSize), resultSize);

            logger.WriteFuncOut("SimplySignPodpiszPDF", bResult);

            return bResult;
        }

        /// <summary>
        /// Token-based twin of SimplySignSignPDFExport. With apiToken replacing three parameters,
        /// resultSize moves to index 9 (pdfToSign 0, size 1, prodConfig 2, apiToken 3, pem 4,
        /// cardNo 5, cardPin 6, errorDesc 7, pdfResult 8), which is why SizeParamIndex on pdfResult
        /// is 9 here instead of 11.
        /// </summary>
        public static bool SimplySignSignPDFApiTokenExport([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pdfToSign, int size, bool prodConfig, [MarshalAs(UnmanagedType.LPWStr)] string apiToken, [MarshalAs(UnmanagedType.LPWStr)] string pem, [MarshalAs(UnmanagedType.LPWStr)] string cardNo, [MarshalAs(UnmanagedType.LPWStr)] string cardPin, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] out byte[] pdfResult, out int resultSize)
        {
            logger.WriteFuncIn("SimplySignPodpiszPDFApiToken");

            logger.WriteInParamAsBase64(nameof(pdfToSign), pdfToSign);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(apiToken), apiToken);
            logger.WriteInParam(nameof(cardNo), cardNo);
            logger.WriteInParamAsSHA256(nameof(cardPin), cardPin);

            bool bResult = SimplySignProxy.SignPDF(pdfToSign, prodConfig, apiToken, pem, cardNo, cardPin, out errorDesc, out pdfResult);

            // Same rule as the credential variant: the length of the signed bytes, or 0 when the
            // proxy returned none, so the marshaller never reads the length of a null array.
            resultSize = pdfResult != null ? pdfResult.Length : 0;

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParamAsBase64(nameof(pdfResult), pdfResult);
            logger.WriteOutParam(nameof(resultSize), resultSize);

            logger.WriteFuncOut("SimplySignPodpiszPDFApiToken", bResult);

            return bResult;
        }


    }
}
