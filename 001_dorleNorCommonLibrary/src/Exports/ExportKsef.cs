/*
 * Wraps KsefService.EncryptToken for callers that pass strings marshalled as wide-character
 * pointers. It logs each input before the call and both outputs after it, then returns the
 * service's result unchanged.
 */
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library.Exports
{
    /// <summary>
    /// Klasa eksportująca metody dla usług KSEF
    /// </summary>
    public class ExportKsef
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
       
        /// <summary>
        /// Szyfruje token KSEF
        /// </summary>
        public static bool EncryptToken([MarshalAs(UnmanagedType.LPWStr)] string token, [MarshalAs(UnmanagedType.LPWStr)] string timestamp, [MarshalAs(UnmanagedType.LPWStr)] string publicKey, [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, [MarshalAs(UnmanagedType.LPWStr)] out string encryptedToken)
        {
            logger.WriteFuncIn("KsefSzyfrujToken");
            // The token reaches the log only through the SHA-256 writer, while the timestamp and
            // public key are written exactly as passed.
            logger.WriteInParamAsSHA256("token", token);
            logger.WriteInParam("timestamp", timestamp );
            logger.WriteInParam("publicKey", publicKey);

            var result = KsefService.EncryptToken(token, timestamp, publicKey, out errorDesc, out encryptedToken);

            logger.WriteOutParam("errorDesc", errorDesc);
            logger.WriteOutParam("encryptedToken", encryptedToken);

            logger.WriteFuncOut("KsefSzyfrujToken", result);
            return result;
        }
    }
}
