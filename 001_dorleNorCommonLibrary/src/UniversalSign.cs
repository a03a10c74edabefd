/*
 * Exported entry points for signing with a certificate supplied as Base64 text plus a password.
 * Each method converts its string inputs from ANSI to UTF-8 and decodes the converted certBase64
 * into bytes. It logs the inputs, with certificate and password only through WriteInParamAsSHA256,
 * and delegates to the matching Service method. Finally it logs the UTF-8 outputs and converts
 * errorDesc and any xmlResult back to ANSI before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public class UniversalSign
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        public static bool UniversalSignDocExport(string docToSign, string certBase64, string password, bool withVerifySign,
            bool returnOnlyDigitialSign, int shaHash, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("UniwersalnyPodpisz");
            // All strings are converted before use, and certBase64 is converted before decoding,
            // so the bytes come from the same UTF-8 string that gets hashed into the log.
            docToSign = Utils.Ansi2Utf8(docToSign);
            password = Utils.Ansi2Utf8(password);
            certBase64 = Utils.Ansi2Utf8(certBase64);
            var certToSign = Utils.FromBase64(certBase64);

            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("returnOnlyDigitialSign", returnOnlyDigitialSign);
            logger.WriteInParam("shaHash", shaHash);

            // shaHash is forwarded unchanged. The trailing false is the same argument position
            // that the smart-card exports fill with true.
            var result = Service.SignDoc(docToSign, certToSign, password, withVerifySign, returnOnlyDigitialSign, shaHash, false, out errorDesc, out xmlResult);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);
            logger.WriteFuncOut("UniwersalnyPodpisz", result);

            return result;
        }

        /// <summary>
        /// Takes file paths and an XPath instead of document text. It returns only errorDesc, and
        /// the bool reports success.
        /// </summary>
        public static bool UniversalSignXMLExport(string pathToSource, string pathToTarget, string xpath, string certBase64, string password, int shaHash, 
            out string errorDesc)
        {
            logger.WriteFuncIn("UniwersalnyPodpiszXML");
            pathToSource = Utils.Ansi2Utf8(pathToSource);
            pathToTarget = Utils.Ansi2Utf8(pathToTarget);
            xpath = Utils.Ansi2Utf8(xpath);
            certBase64 = Utils.Ansi2Utf8(certBase64);
            var certToSign = Utils.FromBase64(certBase64);
            password = Utils.Ansi2Utf8(password);

            logger.WriteInParam("pathToSource", pathToSource);
            logger.WriteInParam("pathToTarget", pathToTarget);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParam("shaHash", shaHash);

            var result = Service.SignXML(pathToSource, pathToTarget, xpath, certToSign, password, shaHash, false, out errorDesc);

            // errorDesc is logged in UTF-8 before conversion, so the log and the caller hold
            // different encodings of the same text.
            logger.WriteOutParam("errorDesc", errorDesc);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            logger.WriteFuncOut("UniwersalnyPodpiszXML", result);

            return result;
        }

        /// <summary>
        /// Works on document text narrowed by an XPath. Both outputs are marshalled as wide strings
        /// and converted back to ANSI after logging.
        /// </summary>
        public static bool UniversalSignDocXPathExport(string docToSign, string xpath, string certBase64, string password, bool withVerifySign, int shaHash,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("UniwersalnyPodpiszXPath");
            docToSign = Utils.Ansi2Utf8(docToSign);
            xpath = Utils.Ansi2Utf8(xpath);
            password = Utils.Ansi2Utf8(password);
            certBase64 = Utils.Ansi2Utf8(certBase64);
            var certToSign = Utils.FromBase64(certBase64);

            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("shaHash", shaHash);

            // Forwards withVerifySign together with the decoded certificate bytes; the remaining
            // flags match UniversalSignDocExport.
            var result = Service.SignDocXPath(docToSign, xpath, certToSign, password, withVerifySign, shaHash, false, out errorDesc, out xmlResult);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);
            logger.WriteFuncOut("UniwersalnyPodpiszXPath", result);

            return result;
        }
    }
}
