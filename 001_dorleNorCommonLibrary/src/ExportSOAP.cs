/*
 * Entry points for signing and sending SOAP envelopes from unmanaged callers; string parameters
 * and outputs are marshalled as UTF-16 wide strings. Each call is bracketed by function-in and
 * function-out log entries, and the real work is delegated to EnvelopeService. The certificate and
 * password are logged only through WriteInParamAsSHA256, while the other inputs and both outputs
 * are logged as given.
 */
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
    public class ExportSOAP
    {
        /// <summary>
        /// A single logger, shared by both methods, created from the global Config.Instance when
        /// the type is initialised.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        public static bool SignEnvelope([MarshalAs(UnmanagedType.LPWStr)] string envelope, [MarshalAs(UnmanagedType.LPWStr)] string certBase64, [MarshalAs(UnmanagedType.LPWStr)] string password,
            [MarshalAs(UnmanagedType.LPWStr)] string signRefId1, [MarshalAs(UnmanagedType.LPWStr)] string signRefId2, int addTimestampMinutes,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult)
        {
            logger.WriteFuncIn("PodpiszKoperte");
            // The certificate is decoded from Base64 here because EnvelopeService.Sign takes raw
            // bytes; SendEnvelope passes the Base64 text on unchanged.
            var certToSign = Utils.FromBase64(certBase64);

            logger.WriteInParam("envelope", envelope);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("signRefId1", signRefId1);
            logger.WriteInParam("signRefId2", signRefId2);
            logger.WriteInParam("addTimestampMinutes", addTimestampMinutes);

            var result = EnvelopeService.Sign(envelope, certToSign, password, signRefId1, signRefId2, addTimestampMinutes, out errorDesc, out xmlResult);

            // Outputs are logged after the call, so the log shows errorDesc and xmlResult exactly
            // as they are returned to the caller.
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("xmlResult", xmlResult);
            logger.WriteFuncOut("PodpiszKoperte", result);

            return result;
        }

        public static bool SendEnvelope([MarshalAs(UnmanagedType.LPWStr)] string envelope, [MarshalAs(UnmanagedType.LPWStr)] string soapAction, 
            [MarshalAs(UnmanagedType.LPWStr)] string certBase64, [MarshalAs(UnmanagedType.LPWStr)] string password, [MarshalAs(UnmanagedType.LPWStr)] string uri,
            int timeout, int protocolVersion, bool skipServerCertificateValidation, bool debugMode,
            [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string plainResult)
        {
            logger.WriteFuncIn("WyslijKoperte");

            logger.WriteInParam("envelope", envelope);
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("soapAction", soapAction);
            logger.WriteInParam("uri", uri);
            logger.WriteInParam("timeout", timeout);
            logger.WriteInParam("protocolVersion", protocolVersion);
            logger.WriteInParam("skipServerCertificateValidation", skipServerCertificateValidation);

            // errorDesc and plainResult come straight from EnvelopeService.Send, and its bool is
            // logged with the function-out entry and returned as is.
            var result = EnvelopeService.Send(envelope, soapAction, certBase64, password, uri, timeout, protocolVersion, skipServerCertificateValidation, debugMode, out errorDesc, out plainResult);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("plainResult", plainResult);
            logger.WriteFuncOut("WyslijKoperte", result);

            return result;
        }
    }
}
