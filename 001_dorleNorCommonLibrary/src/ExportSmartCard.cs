/*
 * Exported wrappers around the smart-card signing and verification services that convert text
 * between ANSI and UTF-8 at the boundary. Each method converts its string inputs with Ansi2Utf8
 * before logging them and delegating. It then logs the UTF-8 outputs and converts errorDesc and,
 * where present, xmlResult back with Uft82Ansi just before returning. The caller therefore sends
 * and receives ANSI text, while everything in between works in UTF-8. PINs are logged only through
 * WriteInParamAsSHA256, and other inputs are logged as given. The static logger is the only shared
 * state.
 */
using System;

namespace dorleNor.Common.Library
{
    public class ExportSmartCard
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Verifies the signatures in xmlToCheck with Xades.ValidationSign and returns its result.
        /// errorDesc starts as null and is then set by that call.
        /// </summary>
        public static bool SmartCardlSignVerificationExport(string xmlToCheck, bool onlyQualified, bool xmlWithOnlyDigitalSign, out string errorDesc)
        {
            errorDesc = null;
            xmlToCheck = Utils.Ansi2Utf8(xmlToCheck);

            logger.WriteInParam(nameof(xmlToCheck), xmlToCheck);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);
            logger.WriteInParam(nameof(xmlWithOnlyDigitalSign), xmlWithOnlyDigitalSign);

            // A null callback means Xades.ValidationSign gets no extra certificate predicate. With
            // onlyQualified set, it receives SmartCardXadesHelper.CertificateIsValid instead.
            Func<System.Security.Cryptography.X509Certificates.X509Certificate2, string> certificateCheckFunc = null;
            if (onlyQualified)
            {
                certificateCheckFunc = SmartCardXadesHelper.CertificateIsValid;
            }

            var result = Xades.ValidationSign(xmlToCheck, out errorDesc, true, certificateCheckFunc);

            // errorDesc is logged before conversion, so the log holds the UTF-8 text while the
            // caller receives the ANSI form.
            logger.WriteOutParam("errorDesc", errorDesc);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            logger.WriteFuncOut("WeryfikujPodpis", result);

            return result;
        }

        /// <summary>
        /// Signs a whole document with the card unlocked by PIN. withVerifySign, onlyQualified and
        /// returnOnlyDigitialSign are passed to SmartCardService.SignDoc unchanged.
        /// </summary>
        public static bool SmartCardlSignDocExport(string docToSign, string PIN, bool withVerifySign,
            bool onlyQualified, bool returnOnlyDigitialSign, out string errorDesc, out string xmlResult)
        {
            logger.WriteFuncIn("SmartCardPodpisz");
            docToSign = Utils.Ansi2Utf8(docToSign);
            PIN = Utils.Ansi2Utf8(PIN);
            logger.WriteInParam(nameof(docToSign), docToSign);
            logger.WriteInParamAsSHA256(nameof(PIN), PIN);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);
            logger.WriteInParam(nameof(returnOnlyDigitialSign), returnOnlyDigitialSign);

            // The inputs used here are the converted UTF-8 strings, not the ANSI ones the caller
            // supplied.
            var result = SmartCardService.SignDoc(docToSign, PIN, withVerifySign, onlyQualified, returnOnlyDigitialSign, true, out errorDesc, out xmlResult);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);
            logger.WriteFuncOut("SmartCardPodpisz", result);

            return result;
        }

        /// <summary>
        /// File-path variant: the paths and XPath are converted like the other strings. There is no
        /// xmlResult output; SmartCardService.SignXML reports only through its bool and errorDesc.
        /// </summary>
        public static bool SmartCardSignXMLExport(string pathToSource, string pathToTarget, string xpath, string PIN,
            bool withVerifySign, bool onlyQualified, out string errorDesc)
        {
            logger.WriteFuncIn("SmartCardPodpiszXML");
            pathToSource = Utils.Ansi2Utf8(pathToSource);
            pathToTarget = Utils.Ansi2Utf8(pathToTarget);
            xpath = Utils.Ansi2Utf8(xpath);
            PIN = Utils.Ansi2Utf8(PIN);
            logger.WriteInParam(nameof(pathToSource), pathToSource);
            logger.WriteInParam(nameof(pathToTarget), pathToTarget);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParamAsSHA256(nameof(PIN), PIN);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);

            var result = SmartCardService.SignXML(pathToSource, pathToTarget, xpath, PIN, withVerifySign, onlyQualified, true, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            logger.WriteFuncOut("SmartCardPodpiszXML", result);

            return result;

        }

        /// <summary>
        /// Like SmartCardlSignDocExport, but with an xpath argument, and handled by
        /// SmartCardService.SignDocXPath. Both errorDesc and xmlResult are logged in UTF-8 and then
        /// converted back to ANSI.
        /// </summary>
        public static bool SmartCardSignDocXPathExport(string docToSign, string xpath, string PIN, bool withVerifySign, bool onlyQualified,
            out string errorDesc, out string xmlResult)
        {
            logger.WriteFuncIn("SmartCardPodpiszXPath");
            docToSign = Utils.Ansi2Utf8(docToSign);
            xpath = Utils.Ansi2Utf8(xpath);
            PIN = Utils.Ansi2Utf8(PIN);
            logger.WriteInParam(nameof(docToSign), docToSign);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParamAsSHA256(nameof(PIN), PIN);
            logger.WriteInParam(nameof(withVerifySign), withVerifySign);
            logger.WriteInParam(nameof(onlyQualified), onlyQualified);

            var result = SmartCardService.SignDocXPath(docToSign, xpath, PIN, withVerifySign, onlyQualified, true, out errorDesc, out xmlResult);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);
            logger.WriteFuncOut("PodpiszXPath", result);

            return result;
        }
    }
}
