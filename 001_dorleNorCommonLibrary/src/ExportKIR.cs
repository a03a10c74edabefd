/*
 * Exposes static entry points that sign XML text, XML files and PDF files, sign an XPath-selected
 * part of a document, read the card holder's data, verify signatures and run the task-list and
 * eDeklaracje operations. Most entry points read Config.Instance.SignWithKIR on each call. When it
 * is true they route to KIRService and log "Tryb Java"; otherwise they route to SmartCardService
 * or Xades and log "Tryb c#". The PDF, task-list and eDeklaracje calls go to KIRService regardless
 * of that setting. Every entry point logs its inputs, with the PIN written only as a SHA-256 hash,
 * then logs its outputs and the boolean result. TypicalUseWithConvert is the shared logging
 * wrapper around delegate-based KIRService calls.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    /// <summary> Eksport funkcjonalności z ePodpis.jar </summary>
    public class ExportKIR
    {
        /// <summary>
        /// One logger built from Config.Instance at type initialisation and shared by every method
        /// here, so all entry and exit records go to the same log.
        /// </summary>
        static readonly Logger logger = Logger.GetInstance(Config.Instance);
        /// <summary>
        /// KIRService.SignDoc, MakeTaskList, TaskList and eDeklaracje are passed below as method
        /// groups, so each must match this signature exactly; changing a parameter here means
        /// changing all four.
        /// </summary>
        internal delegate bool typicalUseWithConvertDataDelegate(string docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, bool showGui, bool showCerts, string pin, out string errorDesc, out string xmlResult);

        /// <summary>
        /// Logs every input, invokes the supplied KIRService function, logs both outputs and
        /// returns its result unchanged. It writes no function entry or exit record, because
        /// callers do that. It performs no encoding conversion itself; callers that need ANSI/UTF-8
        /// conversion do it before and after calling this.
        /// </summary>
        internal static bool TypicalUseWithConvert(string docToSign, bool onlyQualified, bool withVerifySign,
                                               bool returnOnlyDigitialSign,
                                               bool showGui, bool showCerts, string pin, out string errorDesc, out string xmlResult,
                                               typicalUseWithConvertDataDelegate typicalUseWithConvertDataFun)
        {
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("returnOnlyDigitialSign", returnOnlyDigitialSign);
            logger.WriteInParam("showGui", showGui);
            logger.WriteInParam("showCerts", showCerts);
            // The PIN is logged through its SHA-256 hash, so the log shows whether the same PIN
            // was used across calls without holding the PIN itself.
            logger.WriteInParamAsSHA256("pin", pin);

            logger.WriteInfo("Tryb Java");
            // The delegate must assign both out parameters, which the logging and return below
            // rely on.
            bool ret = typicalUseWithConvertDataFun(docToSign, onlyQualified, withVerifySign, returnOnlyDigitialSign, showGui, showCerts,
                pin, out errorDesc, out xmlResult);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            return ret;
        }

        /// <summary>
        /// Funkcja zlecająca podpisanie przekazanego XML-a.
        /// </summary>
        /// <param name="docToSign">Dokument XML, który ma być podpisany.</param>
        /// <param name="pin">Pin karty. Jeżeli podany jest pusty string, wówczas użytkownik zostanie poproszony o wpisanie pinu</param>
        /// <param name="onlyQualified">Jeżeli prawda, to funkcja sprawdza czy certyfikat do podpisu jest certyfikatem do podpisu kwalifikowanego. W przypadku negatywnego sprawdzenia zwracany jest bląd</param>
        /// <param name="withVerifySign">Jeżeli prawda, to funkcja dokonuje weryfikacji podpisanego dokumentu.</param>
        /// <param name="errorDesc">W przypadku błędu zawiera uzasadnienie błędu</param>
        /// <param name="xmlResult">Podpisany dokument XML</param>
        /// <returns>true jeżeli się powiodło</returns>
        public static bool SignDocExport(
            [MarshalAs(UnmanagedType.LPWStr)] string docToSign,
            bool onlyQualified, bool withVerifySign,
            bool returnOnlyDigitialSign,
            bool showGui, bool showCerts,
            [MarshalAs(UnmanagedType.LPWStr)] string pin,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            // The label passed to WriteFuncIn is paired with the same label in WriteFuncOut, so
            // both should be changed together to keep entry and exit records matched in the log.
            logger.WriteFuncIn("Podpisz");

            bool ret = false;
            // The mode flag is read from Config.Instance on every call rather than cached in this
            // class.
            if (Config.Instance.SignWithKIR)
            {
                // The KIR path does its input and output logging inside TypicalUseWithConvert, so
                // nothing is logged here apart from the entry and exit records.
                ret = TypicalUseWithConvert(docToSign, onlyQualified, withVerifySign, returnOnlyDigitialSign, showGui, showCerts, pin,
                                        out errorDesc, out xmlResult, KIRService.SignDoc);

            }
            else
            {
                // The C# path repeats the wrapper's logging but omits showGui and showCerts,
                // because SmartCardService.SignDoc takes neither of them.
                logger.WriteInParam("docToSign", docToSign);
                logger.WriteInParam("onlyQualified", onlyQualified);
                logger.WriteInParam("withVerifySign", withVerifySign);
                logger.WriteInParam("returnOnlyDigitialSign", returnOnlyDigitialSign);
                logger.WriteInParamAsSHA256("pin", pin);
                logger.WriteInfo("Tryb c#");

                // The argument order differs from the entry point's own order: pin comes second,
                // and withVerifySign precedes onlyQualified. Both are bools, so a swap would still
                // compile, and the order must be checked against SmartCardService when editing.
                ret = SmartCardService.SignDoc(docToSign, pin, withVerifySign, onlyQualified, returnOnlyDigitialSign, true, out errorDesc, out xmlResult);
                logger.WriteOutParam("errorDesc", errorDesc);
                logger.WriteOutParam("xmlResult", xmlResult);
            }

            // ret stays false only if the chosen service returned false; the initial value is
            // always overwritten by one of the branches.
            logger.WriteFuncOut("Podpisz", ret);
            return ret;
        }

        /// <summary>
        /// Inputs are logged once before the branch and outputs once after it, because both
        /// services assign errorDesc and xmlResult. The xpath value is passed through unchanged to
        /// select what is signed.
        /// </summary>
        public static bool SignDocXPathExport(
            [MarshalAs(UnmanagedType.LPWStr)] string docToSign,
            [MarshalAs(UnmanagedType.LPWStr)] string xpath,
            bool onlyQualified, bool withVerifySign,
            bool showGui, bool showCerts,
            [MarshalAs(UnmanagedType.LPWStr)] string pin,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("PodpiszXPath");
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("showGui", showGui);
            logger.WriteInParam("showCerts", showCerts);
            logger.WriteInParamAsSHA256("pin", pin);

            bool ret = false;
            if (Config.Instance.SignWithKIR)
            {
                logger.WriteInfo("Tryb Java");
                ret = KIRService.SignDocXPath(docToSign, xpath, onlyQualified, withVerifySign, showGui, showCerts,
                            pin, out errorDesc, out xmlResult);
            }
            else
            {
                logger.WriteInfo("Tryb c#");

                // Here pin is third, and withVerifySign again precedes onlyQualified; showGui and
                // showCerts are not passed on the C# path.
                ret = SmartCardService.SignDocXPath(docToSign, xpath, pin, withVerifySign, onlyQualified, true, out errorDesc, out xmlResult);
            }
            // Logging sits after the if/else because definite assignment guarantees that both out
            // strings are set on either branch.
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("PodpiszXPath", ret);
            return ret;
        }

        /// <summary>
        /// Always runs through KIRService.MakeTaskList, whatever SignWithKIR says. It has no
        /// MarshalAs attributes, unlike most entry points, and fixes returnOnlyDigitialSign to
        /// false.
        /// </summary>
        public static bool MakeTaskListExport(string docToSign, bool onlyQualified, bool withVerifySign, bool showGui, bool showCerts,
                                     string pin, out string errorDesc, out string xmlResult)
        {
            logger.WriteFuncIn("WykonajMakeTaskList");
            // The document is converted with Ansi2Utf8 before it reaches KIRService, and the
            // outputs are converted back with Uft82Ansi afterwards. Both directions are needed for
            // the caller to get text in the same encoding it sent.
            docToSign = Utils.Ansi2Utf8(docToSign);

            bool ret = TypicalUseWithConvert(docToSign, onlyQualified, withVerifySign, false, showGui, showCerts, pin,
                out errorDesc, out xmlResult, KIRService.MakeTaskList);

            // The conversion runs even when ret is false, so errorDesc reaches the caller in the
            // same encoding as a successful result.
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);

            logger.WriteFuncOut("WykonajMakeTaskList", ret);
            return ret;
        }
        /// <summary>
        /// Follows the same pattern as MakeTaskListExport: ANSI-to-UTF-8 input, a forced-false
        /// returnOnlyDigitialSign, a KIRService-only call and UTF-8-to-ANSI outputs, here using
        /// KIRService.TaskList.
        /// </summary>
        public static bool TaskListExport(string docToSign, bool onlyQualified, bool withVerifySign, bool showGui, bool showCerts,
                                     string pin, out string errorDesc, out string xmlResult)
        {
            logger.WriteFuncIn("WykonajTaskList");
            docToSign = Utils.Ansi2Utf8(docToSign);

            bool ret = TypicalUseWithConvert(docToSign, onlyQualified, withVerifySign, false, showGui, showCerts, pin,
                out errorDesc, out xmlResult, KIRService.TaskList);

            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);

            logger.WriteFuncOut("WykonajTaskList", ret);
            return ret;
        }

        /// <summary>
        /// Returns the card holder's identity fields through out parameters instead of a signed
        /// document. Both services take the same arguments in the same order, so the two branches
        /// mirror each other.
        /// </summary>
        public static bool GetUserDataExport(
            [MarshalAs(UnmanagedType.LPWStr)] string docToSign,
            bool onlyQualified, bool withVerifySign, bool showGui, bool showCerts,
            [MarshalAs(UnmanagedType.LPWStr)] string pin,
            [MarshalAs(UnmanagedType.LPWStr)] out string serialNumber,
            [MarshalAs(UnmanagedType.LPWStr)] out string firstName,
            [MarshalAs(UnmanagedType.LPWStr)] out string lastName,
            [MarshalAs(UnmanagedType.LPWStr)] out string PESEL,
            [MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth,
            out char gender,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("PobierzDane");
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("showGui", showGui);
            logger.WriteInParam("showCerts", showCerts);
            logger.WriteInParamAsSHA256("pin", pin);
            bool ret = false;
            if (Config.Instance.SignWithKIR)
            {
                logger.WriteInfo("Tryb Java");
                ret = KIRService.GetUserData(docToSign, onlyQualified, withVerifySign, showGui, showCerts,
                    pin, out serialNumber, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out errorDesc);
            }
            else
            {
                logger.WriteInfo("Tryb c#");
                ret = SmartCardService.GetUserData(docToSign, onlyQualified, withVerifySign, showGui, showCerts, pin, out serialNumber, out firstName,
                    out lastName, out PESEL, out dateOfBirth, out gender, out errorDesc);
            }
            // Every string output is logged after the branch, but gender is a char and is not
            // written to the log.
            logger.WriteOutParam("serialNumber", serialNumber);
            logger.WriteOutParam("firstName", firstName);
            logger.WriteOutParam("lastName", lastName);
            logger.WriteOutParam("PESEL", PESEL);
            logger.WriteOutParam("dateOfBirth", dateOfBirth);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("PobierzDane", ret);
            return ret;
        }

        /// <summary>
        /// Checks the signature in xmlToCheck, and reports the reason for a failure through
        /// errorDesc.
        /// </summary>
        public static bool VerifyExport(
            [MarshalAs(UnmanagedType.LPWStr)] string xmlToCheck,
            bool onlyQualified,
            bool xmlWithOnlyDigitalSign,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("WeryfikujPodpis");
            logger.WriteInParam("xmlToCheck", xmlToCheck);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("xmlWithOnlyDigitalSign", xmlWithOnlyDigitalSign);

            bool ret = false;
            if (Config.Instance.SignWithKIR)
            {
                logger.WriteInfo("Tryb Java");
                // Only the KIR path receives xmlWithOnlyDigitalSign; the C# call below takes fixed
                // arguments instead.
                ret = KIRService.Verify(xmlToCheck, onlyQualified, xmlWithOnlyDigitalSign, out errorDesc);

            }
            else
            {
                logger.WriteInfo("Tryb c#");
                // The certificate check callback stays null unless onlyQualified is set. In that
                // case SmartCardXadesHelper.CertificateIsValid is passed, which maps each
                // certificate to a string.
                Func<X509Certificate2, string> isValid = null;

                if (onlyQualified)
                {
                    isValid = SmartCardXadesHelper.CertificateIsValid;
                }

                // The literal true is a fixed argument to Xades.ValidationSign, so the caller
                // cannot change it through this entry point.
                ret = Xades.ValidationSign(xmlToCheck, out errorDesc, true, isValid);
            }
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("WeryfikujPodpis", ret);
            return ret;
        }

        /// <summary>
        /// Uses the same ANSI/UTF-8 round trip and KIRService-only routing as the task-list calls,
        /// but passes returnOnlyDigitialSign through from the caller rather than forcing it to
        /// false.
        /// </summary>
        public static bool eDeklaracjeExport(string docToSign, bool onlyQualified, bool withVerifySign, bool returnOnlyDigitialSign, bool showGui,
                                            bool showCerts, string pin, out string errorDesc, out string xmlResult)
        {
            logger.WriteFuncIn("eDeklaracje");
            docToSign = Utils.Ansi2Utf8(docToSign);
            bool ret = TypicalUseWithConvert(docToSign, onlyQualified, withVerifySign, returnOnlyDigitialSign, showGui, showCerts, pin,
                out errorDesc, out xmlResult, KIRService.eDeklaracje);

            // Both outputs are converted back to ANSI whether or not the call succeeded.
            errorDesc = Utils.Uft82Ansi(errorDesc);
            xmlResult = Utils.Uft82Ansi(xmlResult);

            logger.WriteFuncOut("eDeklaracje", ret);
            return ret;

        }

        /// <summary>
        /// Funkcja zlecająca podpisanie plików PDF.
        /// </summary>
        /// <param name="pathToSourcePDF">Pełna ścieżka do dokumentu PDF, który ma zostać podpisany.</param>
        /// <param name="pathToSignedPDF">Pełna ścieżka do dokumentu PDF, na którym zapisany zostanie podpisany dokument.</param>
        /// <param name="onlyQualified">Parametr <b>onlyQualified</b>, jeżeli będzie miał wrtość <b>true</b>, wówczas użytkownik będzie mógł wybrać podpisanie tylko kwalifikowane. W przypadku wyboru podpisu niekwalifikowanego zwracany będzie błąd o treści "Certyfikat do podpisu nie jest certyfikatem kwalifikowanym"</param>
        /// <param name="pin">Pin karty. Jeżeli podany pin nie jest prawidłowy to użytkownik zostanie poproszony o podanie pinu od nowa.</param>
        /// <param name="errorDesc">W przypadku błędu zawiera uzasadnienie błędu</param>
        /// <returns>true jeżeli się powiodło</returns>
        public static bool SignPDFExport(
            [MarshalAs(UnmanagedType.LPWStr)] string pathToSourcePDF,
            [MarshalAs(UnmanagedType.LPWStr)] string pathToSignedPDF,
            bool onlyQualified,
            bool showGui,
            bool showCerts,
            [MarshalAs(UnmanagedType.LPWStr)] string pin,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            // Has no C# branch, so PDF signing always goes through KIRService.SignPDF whatever
            // SignWithKIR says. The result is written to pathToSignedPDF rather than returned as
            // text.
            logger.WriteFuncIn("PodpiszPDF");
            logger.WriteInParam("pathToSourcePDF", pathToSourcePDF);
            logger.WriteInParam("pathToSignedPDF", pathToSignedPDF);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("showGui", showGui);
            logger.WriteInParam("showCerts", showCerts);
            logger.WriteInParamAsSHA256("pin", pin);

            // Only errorDesc comes back, and success is reported solely through ret.
            bool ret = KIRService.SignPDF(pathToSourcePDF, pathToSignedPDF, onlyQualified, showGui, showCerts, pin, out errorDesc);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("PodpiszPDF", ret);
            return ret;
        }



        /// <summary>
        /// Works on file paths instead of document text. The service receives pathToSource,
        /// pathToTarget and xpath, and only errorDesc is returned to the caller.
        /// </summary>
        public static bool SignXMLExport(
            [MarshalAs(UnmanagedType.LPWStr)] string pathToSource,
            [MarshalAs(UnmanagedType.LPWStr)] string pathToTarget,
            [MarshalAs(UnmanagedType.LPWStr)] string xpath,
            bool onlyQualified,
            bool showGui,
            bool showCerts,
            [MarshalAs(UnmanagedType.LPWStr)] string pin,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("PodpiszXML");
            logger.WriteInParam("pathToSource", pathToSource);
            logger.WriteInParam("pathToTarget", pathToTarget);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParam("onlyQualified", onlyQualified);
            logger.WriteInParam("showGui", showGui);
            logger.WriteInParam("showCerts", showCerts);
            logger.WriteInParamAsSHA256("pin", pin);
            bool ret = false;
            if (Config.Instance.SignWithKIR)
            {
                logger.WriteInfo("Tryb Java");
                ret = KIRService.SignXML(pathToSource, pathToTarget, xpath, onlyQualified, showGui, showCerts, pin, out errorDesc);
            }
            else
            {
                logger.WriteInfo("Tryb c#");
                // The C# call puts pin fourth and passes the literals true and false between pin
                // and errorDesc, so inserting a new argument must respect that order.
                ret = SmartCardService.SignXML(pathToSource, pathToTarget, xpath, pin, true, onlyQualified, false, out errorDesc);
            }
            // Both branches assign errorDesc, so it can be logged here after either mode has run.
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("PodpiszXML", ret);
            return ret;

        }
    }
}
