/*
 * Exports signing and verification operations as unmanaged stdcall functions that take and return
 * wide strings, so native code can call them. Each function writes an entry record with the shared
 * logger and decodes the base64 certificate into bytes. It then logs the inputs, with the
 * certificate and password logged only as SHA-256 hashes. The work is delegated to the matching
 * PZService method, whose bool result and out values are logged and passed back unchanged. The two
 * multi-document functions also marshal string arrays whose lengths travel in separate size
 * parameters.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Holds only static export functions; the sole state is the logger shared by all of them.
    /// </summary>
    public class ExportPZ
    {
        /// <summary>
        /// Created once, when the type is first initialized, from the configuration singleton, and
        /// reused by every exported function.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        // 4.1.2.1 Podpisz
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZSignDocExport(
           [In, MarshalAs(UnmanagedType.LPWStr)] string docToSign, // xPipe
           [In, MarshalAs(UnmanagedType.LPWStr)] string additionalInfo,
           [In] bool prodConfig, // 1 - prod, 0- test
           [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64, // klucz publiczny certyfikatu jako stringa w postaci base64
           [In, MarshalAs(UnmanagedType.LPWStr)] string password,
           [In, MarshalAs(UnmanagedType.LPWStr)] string successUrl,
           [In, MarshalAs(UnmanagedType.LPWStr)] string failureUrl,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string signDocUrl)
        {
            // The label given to WriteFuncIn is repeated in WriteFuncOut below, which pairs the
            // entry and exit records of one call in the log.
            logger.WriteFuncIn("PZPodpisz");
            // The certificate is decoded before any parameter is logged. A null or malformed
            // base64 string gives no bytes, and the service reports the unreadable certificate
            // in errorDesc.
            var cert = Utils.FromBase64(certBase64);

            logger.WriteInParam(nameof(docToSign), docToSign);
            logger.WriteInParam(nameof(additionalInfo), additionalInfo);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            // The certificate and password are written as SHA-256 hashes, so the log can show
            // whether two calls used the same values without recording them. The decoded bytes in
            // cert are what goes to the service.
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);
            logger.WriteInParam(nameof(successUrl), successUrl);
            logger.WriteInParam(nameof(failureUrl), failureUrl);

            // errorDesc and signDocUrl are assigned by PZService, so this function never sets them
            // itself; they are logged only after the call returns.
            var r = PZService.SignDoc(docToSign, additionalInfo, prodConfig, cert, password, successUrl, failureUrl, out errorDesc,
                out signDocUrl);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(signDocUrl), signDocUrl);
            logger.WriteFuncOut("PZPodpisz", r);

            return r;
        }

        // 4.1.2.2 Zaznacz do podpisu
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZSignDocXPathExport(
            [In, MarshalAs(UnmanagedType.LPWStr)] string docToSign, // xPipe
           [In, MarshalAs(UnmanagedType.LPWStr)] string additionalInfo,
           [In, MarshalAs(UnmanagedType.LPWStr)] string xpath,
           [In] bool prodConfig, // 1 - prod, 0- test
           [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64, // klucz publiczny certyfikatu jako stringa w postaci base64
           [In, MarshalAs(UnmanagedType.LPWStr)] string password,
           [In, MarshalAs(UnmanagedType.LPWStr)] string successUrl,
           [In, MarshalAs(UnmanagedType.LPWStr)] string failureUrl,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string signDocUrl
           )
        {
            logger.WriteFuncIn("PZPodpiszXPath");
            // Same order as PZSignDocExport: the certificate is decoded first, then the inputs are
            // logged.
            var cert = Utils.FromBase64(certBase64);

            logger.WriteInParam(nameof(docToSign), docToSign);
            logger.WriteInParam(nameof(additionalInfo), additionalInfo);
            logger.WriteInParam(nameof(xpath), xpath);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);
            logger.WriteInParam(nameof(successUrl), successUrl);
            logger.WriteInParam(nameof(failureUrl), failureUrl);

            // Differs from SignDoc only by the xpath argument, which goes between additionalInfo
            // and prodConfig.
            var r = PZService.SignDocXPath(docToSign, additionalInfo, xpath, prodConfig, cert, password, successUrl, failureUrl, out errorDesc,
                out signDocUrl);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(signDocUrl), signDocUrl);
            logger.WriteFuncOut("PZPodpiszXPath", r);

            return r;
        }

        // 4.1.3.1 Pobranie podpisanego
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZGetSignedDoc(
            [In, MarshalAs(UnmanagedType.LPWStr)] string signedDocUrl,
           [In] bool prodConfig,
           [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64,
           [In, MarshalAs(UnmanagedType.LPWStr)] string password,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("PZPobierzPodpisany");
            // The certificate is decoded first, as in the signing exports.
            var cert = Utils.FromBase64(certBase64);

            logger.WriteInParam(nameof(signedDocUrl), signedDocUrl);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);

            // xmlResult comes back from PZService and is logged in full below.
            var r = PZService.GetSignedDoc(signedDocUrl, prodConfig, cert, password, out errorDesc, out xmlResult);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(xmlResult), xmlResult);
            logger.WriteFuncOut("PZPobierzPodpisany", r);

            return r;
        }

        // 4.2.2.1 Podpisywanie wielu dokumentów
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZSignDocsExport(
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] docsToSign, //xPipe
            [In] int size,
            [In, MarshalAs(UnmanagedType.LPWStr)] string additionalInfo,
            [In] bool prodConfig, // 1 - prod, 0- test
            [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64,
            [In, MarshalAs(UnmanagedType.LPWStr)] string password,
            [In, MarshalAs(UnmanagedType.LPWStr)] string successUrl,
            [In, MarshalAs(UnmanagedType.LPWStr)] string failureUrl,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string signDocsUrl)
        {
            // Logged under its own label, so multi-document calls are distinguishable from single
            // ones in the log.
            logger.WriteFuncIn("PZPodpiszKilka");
            var cert = Utils.FromBase64(certBase64);
            
            // Only the element count is written here, or the text "null" when no array arrived;
            // the documents themselves are logged one per entry below.
            logger.WriteInParam(nameof(docsToSign), docsToSign != null ? docsToSign.Length.ToString() : "null");
            logger.WriteInParam(nameof(additionalInfo), additionalInfo);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);
            logger.WriteInParam(nameof(successUrl), successUrl);
            logger.WriteInParam(nameof(failureUrl), failureUrl);

            // Entries are numbered from 1. For an array of two documents the log gets "Dokument nr
            // 1" and "Dokument nr 2". The loop runs only when AnyLazy returns true for the array.
            if (docsToSign.AnyLazy())
            {
                for (int i = 0; i < docsToSign.Length; i++)
                {
                    logger.WriteInParam($"Dokument nr {i + 1}", docsToSign[i]);
                }
            }

            // The whole array goes to PZService in one call, and a single signDocsUrl comes back
            // for all documents.
            var r = PZService.SignDocs(docsToSign, additionalInfo, prodConfig, cert, password, successUrl, failureUrl, out errorDesc,
                out signDocsUrl);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(signDocsUrl), signDocsUrl);
            logger.WriteFuncOut("PZPodpiszKilka", r);
            return r;
        }

        // 4.2.2.2 Pobieranie wielu dokumentów
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZGetSignedDocs([In, MarshalAs(UnmanagedType.LPWStr)] string signedDocsUrl, [In] int signedDocsCount,
            [In] bool prodConfig, // 1 - prod, 0- test
            [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64, // klucz publiczny certyfikatu jako stringa w postaci base64
            [In, MarshalAs(UnmanagedType.LPWStr)] string password,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 7)] out string[] signedDocs, //xPipe

            out int getSignedDocsCount)
        {
            logger.WriteFuncIn("PZPobierzPodpisane");
            var cert = Utils.FromBase64(certBase64);

            logger.WriteInParam(nameof(signedDocsUrl), signedDocsUrl);
            logger.WriteInParam(nameof(signedDocsCount), signedDocsCount);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);

            // signedDocsCount is passed through to PZService as received; the function itself does
            // not use it to size signedDocs.
            var r = PZService.GetSignedDocs(signedDocsUrl, signedDocsCount, prodConfig, cert, password,
                out errorDesc, out signedDocs);

            // getSignedDocsCount is the parameter at index 7, which SizeParamIndex on signedDocs
            // names, so it tells the marshaller how many strings to copy back. With three signed
            // documents it becomes 3, and three entries "Podpisany dokument nr 1" to "nr 3" are
            // logged. When AnyLazy returns false it is set to 0.
            if (signedDocs.AnyLazy())
            {
                getSignedDocsCount = signedDocs.Length;
                for (int i = 0; i < getSignedDocsCount; i++)
                {
                    logger.WriteOutParam($"Podpisany dokument nr {i + 1}", signedDocs[i]);
                }
            }
            else
            {
                getSignedDocsCount = 0;
            }

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteOutParam(nameof(getSignedDocsCount), getSignedDocsCount);
            logger.WriteFuncOut("PZPobierzPodpisane", r);

            return r;
        }

        /// <summary>
        /// Unlike the other exports, this one takes no certificate, password or environment flag;
        /// only the signed document goes to PZService.GetUserData.
        /// </summary>
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZGetUserDataExport(
            [In, MarshalAs(UnmanagedType.LPWStr)] string signedDoc,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string login,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string firstName,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string lastName,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string PESEL,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth,
           [Out] out char gender,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc)
        {
            logger.WriteFuncIn("PZPobierzDane");
            logger.WriteInParam(nameof(signedDoc), signedDoc);

            var r = PZService.GetUserData(signedDoc, out login, out firstName, out lastName, out PESEL, out dateOfBirth, out gender,
                out errorDesc);

            // Every out value except gender is written to the log.
            logger.WriteOutParam(nameof(login), login);
            logger.WriteOutParam(nameof(firstName), firstName);
            logger.WriteOutParam(nameof(lastName), lastName);
            logger.WriteOutParam(nameof(PESEL), PESEL);
            logger.WriteOutParam(nameof(dateOfBirth), dateOfBirth);
            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteFuncOut("PZPobierzDane", r);

            return r;
        }

        // 4.1.4.1 Weryfikacja podpisu
        [DllExport(CallingConvention = CallingConvention.StdCall)]
        public static bool PZVerifyExport(
            [In, MarshalAs(UnmanagedType.LPWStr)] string xmlToCheck, // xPipe
           [In] bool prodConfig, // 1 - prod, 0- test
           [In, MarshalAs(UnmanagedType.LPWStr)] string certBase64, // klucz publiczny certyfikatu jako stringa w postaci base64
           [In, MarshalAs(UnmanagedType.LPWStr)] string password,
           [Out, MarshalAs(UnmanagedType.LPWStr)] out string errorDesc
            )
        {
            logger.WriteFuncIn("PZWeryfikujPodpis");
            // Decodes the certificate before logging, as in the other exports that take one.
            var cert = Utils.FromBase64(certBase64);

            logger.WriteInParam(nameof(xmlToCheck), xmlToCheck);
            logger.WriteInParam(nameof(prodConfig), prodConfig);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(password), password);

            // Verification reports its outcome only through the bool result and errorDesc; no
            // other data comes back.
            var r = PZService.Verify(xmlToCheck, prodConfig, cert, password, out errorDesc);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteFuncOut("PZWeryfikujPodpis", r);

            return r;
        }
    }
}
