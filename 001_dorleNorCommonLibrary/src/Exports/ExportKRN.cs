/*
 * Exposes one static entry point that marshals its strings and out values as wide-character
 * pointers and forwards them unchanged to KrnService.SoapEnvelope. Inputs are logged before the
 * call, and outputs plus the returned flag after it, so each log pair brackets one service call.
 */
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library.Exports
{
    public static class ExportKRN
    {
        /// <summary>
        /// Shared by every call and built once from Config.Instance.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
        
        public static bool SignKRN
        (
            [MarshalAs(UnmanagedType.LPWStr)]string envelope,
            [MarshalAs(UnmanagedType.LPWStr)]string certBase64,
            [MarshalAs(UnmanagedType.LPWStr)]string password,
            int assertionValidTime,
            [MarshalAs(UnmanagedType.LPWStr)]out string errorDesc,
            [MarshalAs(UnmanagedType.LPWStr)]out string soapResult
        )
        {
            logger.WriteFuncIn("PodpiszKRN");
            logger.WriteInParam("envelope", envelope);
            // The certificate and password use the SHA-256 logging variant, unlike the other
            // inputs.
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("password", password);
            logger.WriteInParam("assertionValidTime", assertionValidTime);
            
            var result = KrnService.SoapEnvelope(
                envelope,
                certBase64,
                password,
                assertionValidTime,
                out errorDesc,
                out soapResult
            );
            
            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("soapResult", soapResult);
            logger.WriteFuncOut("PodpiszKRN", result);
            
            return result;
        }
        
    }
}
