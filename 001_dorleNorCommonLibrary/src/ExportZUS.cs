/*
 * Entry points with LPWStr marshalling on their string parameters, wrapping certificate checks and
 * XML signing. Each method decodes the Base64 certificate, logs entry and inputs, delegates, logs
 * every string out value and the result, then returns the delegate's bool unchanged. The
 * certificate and password go through WriteInParamAsSHA256, while paths, xpath, flags and document
 * text go through WriteInParam. The three signing methods read Config.Instance.ZUSSignByJava on
 * every call: false sends the work to the in-process Service, true sends it to ZUSService, which
 * runs an external Java process.
 */
using System;
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public class ExportZUS
    {
        /// <summary>
        /// Built once, when the type is first used, from Config.Instance; every method here writes
        /// through this one instance.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Result comes from ZUSService.CheckCert, which opens the certificate without checking its
        /// validity period. An expired certificate therefore still returns true, with a lowercase
        /// thumbprint and both dates as "yyyy-MM-dd HH:mm:ss". A wrong password or unreadable bytes
        /// give false, and errorDesc holds the reason.
        /// </summary>
        public static bool ZUSCheckCertExport([MarshalAs(UnmanagedType.LPWStr)]string certBase64,
                                              [MarshalAs(UnmanagedType.LPWStr)]string password,
                                              [MarshalAs(UnmanagedType.LPWStr)]out string thumbprint,
                                              [MarshalAs(UnmanagedType.LPWStr)]out string validFrom,
                                              [MarshalAs(UnmanagedType.LPWStr)]out string validTo,
                                              [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc)
        {
            // The Polish label is written both here and in WriteFuncOut, so the entry and exit
            // lines of one call carry the same name in the log.
            logger.WriteFuncIn("ZUSSprawdzCertyfikat");
            // Decoding comes before any logging; an invalid Base64 value gives no bytes, and the
            // service reports the unreadable certificate in errorDesc.
            var certFileRaw = Utils.FromBase64(certBase64);
            // Both secrets are logged with the hashing method, unlike the plain inputs of the
            // signing methods below.
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            var result = ZUSService.CheckCert(certFileRaw: certFileRaw,
                                              password: password,
                                              thumbprint: out thumbprint,
                                              validFrom: out validFrom,
                                              validTo: out validTo,
                                              errorDesc: out errorDesc);
            // Out values are logged even on failure; CheckCert sets them to null first, so a
            // failed call logs nulls plus errorDesc.
            logger.WriteOutParam("thumbprint", thumbprint);
            logger.WriteOutParam("validFrom", validFrom);
            logger.WriteOutParam("validTo", validTo);
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("ZUSSprawdzCertyfikat", result);
            return result;
        }

        /// <summary>
        /// GetUserData returns true as soon as the certificate opens, even if the subject lacks
        /// names or a PESEL. In that case the missing outs stay null and errorDesc explains why, so
        /// callers must check errorDesc as well as the bool. gender is a char with no marshalling
        /// attribute and is a space when unknown.
        /// </summary>
        public static bool ZUSGetUserDataExport([MarshalAs(UnmanagedType.LPWStr)]string certBase64,
                                                [MarshalAs(UnmanagedType.LPWStr)]string password,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string serialNumber,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string serialNumberSubject,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string firstName,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string lastName,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string PESEL,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string dateOfBirth,
                                                out char gender,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string validFrom,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string validTo,
                                                [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc)
        {
            // Same call order as ZUSCheckCertExport: log entry, decode, log hashed secrets,
            // delegate, log outputs.
            logger.WriteFuncIn("ZUSPobierzDane");
            var certFileRaw = Utils.FromBase64(certBase64);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            var result = ZUSService.GetUserData(certFileRaw: certFileRaw,
                                                password: password,
                                                serialNumber: out serialNumber,
                                                serialNumberSubject: out serialNumberSubject,
                                                firstName: out firstName,
                                                lastName: out lastName,
                                                PESEL: out PESEL,
                                                dateOfBirth: out dateOfBirth,
                                                gender: out gender,
                                                validFrom: out validFrom,
                                                validTo: out validTo,
                                                errorDesc: out errorDesc);
            // Every string out is logged here; gender is the only output left out.
            logger.WriteOutParam("serialNumber", serialNumber);
            logger.WriteOutParam("serialNumberSubject", serialNumberSubject);
            logger.WriteOutParam("firstName", firstName);
            logger.WriteOutParam("lastName", lastName);
            logger.WriteOutParam("PESEL", PESEL);
            logger.WriteOutParam("dateOfBirth", dateOfBirth);
            logger.WriteOutParam("validFrom", validFrom);
            logger.WriteOutParam("validTo", validTo);
            logger.WriteOutParam("errorDesc", errorDesc);
            // The bool logged and returned here can be true while errorDesc is set (see
            // ZUSService.GetUserData).
            logger.WriteFuncOut("ZUSPobierzDane", result);
            return result;
        }

        /// <summary>
        /// Passed as shaHash to each Service call in this class; the Java path has no parameter for
        /// it.
        /// </summary>
        private const int ZUS_XADES_SHA = 256;

        /// <summary>
        /// Reads the XML file at pathToSource, signs the node chosen by xpath, and writes the
        /// result to pathToTarget. In Java mode the source path and xpath are checked before the
        /// certificate is opened, and the target file receives only the signed node, not the whole
        /// source document.
        /// </summary>
        public static bool ZUSSignXMLExport([MarshalAs(UnmanagedType.LPWStr)]string pathToSource,
                                            [MarshalAs(UnmanagedType.LPWStr)]string pathToTarget,
                                            [MarshalAs(UnmanagedType.LPWStr)]string xpath,
                                            [MarshalAs(UnmanagedType.LPWStr)]string certBase64,
                                            [MarshalAs(UnmanagedType.LPWStr)]string password,
                                            [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc)
        {
            // Both paths and xpath are logged as they are, before the mode is chosen.
            logger.WriteFuncIn("ZUSPodpiszXML");
            var certFileRaw = Utils.FromBase64(certBase64);
            logger.WriteInParam("pathToSource", pathToSource);
            logger.WriteInParam("pathToTarget", pathToTarget);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            bool result;
            // Both branches take the same certificate and password, but only the C# path takes
            // ZUS_XADES_SHA and addXmlDeclaration.
            if (!Config.Instance.ZUSSignByJava)
            {
                // The mode is logged so a log entry shows which engine produced a given signature.
                logger.WriteInfo("Tryb c#");
                result = Service.SignXML(pathToSource: pathToSource,
                                         pathToTarget: pathToTarget,
                                         xpath: xpath,
                                         certFileRaw: certFileRaw,
                                         password: password,
                                         shaHash: ZUS_XADES_SHA,
                                         addXmlDeclaration: true,
                                         errorDesc: out errorDesc);
            }
            else
            {
                logger.WriteInfo("Tryb Java");
                // ZUSService.SignXML opens the certificate with its validity check on, so an
                // expired certificate fails here, although ZUSCheckCertExport accepts it.
                result = ZUSService.SignXML(pathToSource: pathToSource,
                                             pathToTarget: pathToTarget,
                                             xpath: xpath,
                                             certFileRaw: certFileRaw,
                                             password: password,
                                             errorDesc: out errorDesc);
            }
            // errorDesc is written by whichever branch ran; it is logged after the branch so both
            // modes produce the same log shape.
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteFuncOut("ZUSPodpiszXML", result);
            return result;
        }

        /// <summary>
        /// Signs the whole docToSign string and returns the signed XML in xmlResult. withVerifySign
        /// validates the produced signature. returnOnlyDigitialSign returns only the first element
        /// whose local name is Signature, or the whole document if there is none. In Java mode,
        /// xmlResult already holds the signed XML when verification fails, so a false result may
        /// still come with content.
        /// </summary>
        public static bool ZUSSignDocExport([MarshalAs(UnmanagedType.LPWStr)]string docToSign, [MarshalAs(UnmanagedType.LPWStr)]string certBase64,
                                            [MarshalAs(UnmanagedType.LPWStr)]string password, bool withVerifySign, bool returnOnlyDigitialSign,
                                            [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)]out string xmlResult)
        {
            logger.WriteFuncIn("ZUSPodpisz");
            var certFileRaw = Utils.FromBase64(certBase64);
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            // Both flags are logged so a failure can be tied to verification or extraction.
            logger.WriteInParam("withVerifySign", withVerifySign);
            logger.WriteInParam("returnOnlyDigitialSign", returnOnlyDigitialSign);
            bool result;
            // Same switch as ZUSSignXMLExport; only the C# branch receives ZUS_XADES_SHA and
            // addXMLDeclaration.
            if (!Config.Instance.ZUSSignByJava)
            {
                logger.WriteInfo("Tryb c#");
                result = Service.SignDoc(docToSign: docToSign,
                                         certFileRaw: certFileRaw,
                                         password: password,
                                         withVerifySign: withVerifySign,
                                         returnOnlyDigitialSign: returnOnlyDigitialSign,
                                         shaHash: ZUS_XADES_SHA,
                                         addXMLDeclaration: true,
                                         errorDesc: out errorDesc,
                                         xmlResult: out xmlResult);
            }
            else
            {
                // The Java branch gets the same flags but applies verification and Signature
                // extraction in C# after the process returns.
                logger.WriteInfo("Tryb Java");
                result = ZUSService.SignDoc(docToSign: docToSign,
                                             certFileRaw: certFileRaw,
                                             password: password,
                                             withVerifySign: withVerifySign,
                                             returnOnlyDigitialSign: returnOnlyDigitialSign,
                                             errorDesc: out errorDesc,
                                             xmlResult: out xmlResult);
            }
            logger.WriteOutParam("errorDesc", errorDesc);
            // xmlResult is logged whether the call succeeded or not; see the note on the method
            // about verification failures.
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("ZUSPodpisz", result);
            return result;
        }

        /// <summary>
        /// Signs only the node that xpath selects inside docToSign and returns the signed fragment.
        /// In Java mode, an empty xpath gives "Pusty XPath." and one that does not compile gives
        /// "Niepoprawny XPath.", both before the certificate is read. The xpath itself is not
        /// passed to the Java process; only the selected node's XML is.
        /// </summary>
        public static bool ZUSSignDocXPathExport([MarshalAs(UnmanagedType.LPWStr)]string docToSign,
                                                 [MarshalAs(UnmanagedType.LPWStr)]string xpath,
                                                 [MarshalAs(UnmanagedType.LPWStr)]string certBase64,
                                                 [MarshalAs(UnmanagedType.LPWStr)]string password,
                                                 bool withVerifySign,
                                                 [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc,
                                                 [MarshalAs(UnmanagedType.LPWStr)]out string xmlResult)
        {
            // Unlike ZUSSignDocExport, there is no option to return only the Signature element.
            logger.WriteFuncIn("ZUSPodpiszXPath");
            var certFileRaw = Utils.FromBase64(certBase64);
            logger.WriteInParam("docToSign", docToSign);
            logger.WriteInParam("xpath", xpath);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("withVerifySign", withVerifySign);
            bool result;
            // Same per-call mode switch as the other signing methods.
            if (!Config.Instance.ZUSSignByJava)
            {
                logger.WriteInfo("Tryb c#");
                result = Service.SignDocXPath(docToSign: docToSign,
                                              xpath: xpath,
                                              certFileRaw: certFileRaw,
                                              password: password,
                                              withVerifySign: withVerifySign,
                                              shaHash: ZUS_XADES_SHA,
                                              addXmlDeclaration: true,
                                              errorDesc: out errorDesc,
                                              xmlResult: out xmlResult);
            }
            else
            {
                logger.WriteInfo("Tryb Java");
                // A node that xpath does not find ends with false and "Zły XPath." without
                // starting the Java process.
                result = ZUSService.SignDocXPath(docToSign: docToSign,
                                                  xpath: xpath,
                                                  certFileRaw: certFileRaw,
                                                  password: password,
                                                  withVerifySign: withVerifySign,
                                                  errorDesc: out errorDesc,
                                                  xmlResult: out xmlResult);
            }
            // Both outputs are logged for either branch; xmlResult may be empty on early failure,
            // since ZUSService.SignDocXPath starts it at an empty string.
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("ZUSPodpiszXPath", result);
            return result;
        }
    }
}
