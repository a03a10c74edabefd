using Net.Pkcs11Interop.Common;
using dorleNor.Common.Library.Resources;
using System;
using System.Collections.Generic;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Proxy protokołu
    /// </summary>
    public static class PKCSProxy
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);
        /// <summary>
        /// Podpisanie danych
        /// </summary>
        /// <param name="data"></param>
        /// <param name="tokenPin"></param>
        /// <param name="service"></param>
        /// <param name="certInfo"></param>
        /// <param name="errorDesc"></param>
        /// <returns></returns>
        public static byte[] SignData(byte[] data, string tokenPin, PKCSTokenService service, PKCSCertInfo certInfo, ref string errorDesc)
        {
            try
            {
                return service.SignData(data, certInfo, tokenPin);
            }
            catch (Pkcs11Exception pkcsEx) when (pkcsEx.RV == CKR.CKR_FUNCTION_FAILED)
            {
                try
                {
                    // A second failure of any kind is not retried again and is reported through
                    // errorDesc.
                    return service.SignData(data, certInfo, tokenPin);
                }
                catch (Exception ex)
                {
                    errorDesc = HandleException(ex, "Wystąpił błąd podczas wyliczania podpisu.");
                }
            }
            catch (Exception ex)
            {
                errorDesc = HandleException(ex, "Wystąpił błąd podczas wyliczania podpisu.");
            }
            return null;
        }

        /// <summary>
        /// Pobranie informacji o posiadanych certyfikatach
        /// </summary>
        /// <param name="service"></param>
        /// <param name="errorDesc"></param>
        /// <returns></returns>
        public static List<PKCSCertInfo> GetCertificates(PKCSTokenService service, ref string errorDesc)
        {
            try
            {
                return service.GetCertificates(ref errorDesc);
            }
            catch (Exception ex)
            {
                errorDesc = HandleException(ex, "Wystąpił problem podczas pobierania informacji o certyfikacie.");
            }
            return null;
        }

        /// <summary>
        /// Obsługuje bład rzucony z usługi pkcs11
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="baseMessage"></param>
        /// <returns></returns>
        private static string HandleException(Exception ex, string baseMessage)
        {
            var errorDesc = string.Empty;
            var pkcsEx = ex as Pkcs11Exception;
            if (pkcsEx != null)
            {
                logger.WriteInfo("Wystąpił błąd operacji: " + pkcsEx.Message);
                switch (pkcsEx.RV)
                {
                    case CKR.CKR_FUNCTION_FAILED: errorDesc = CryptokiErrors.FunctionFailed; break;
                    case CKR.CKR_DEVICE_ERROR: errorDesc = CryptokiErrors.DeviceError; break;
                    case CKR.CKR_DEVICE_MEMORY: errorDesc = CryptokiErrors.DeviceMemory; break;
                    // A removed device and an invalid session handle get the same message, since
                    // both mean the open session to the token is gone.
                    case CKR.CKR_DEVICE_REMOVED:
                    case CKR.CKR_SESSION_HANDLE_INVALID: errorDesc = CryptokiErrors.DeviceRemoved; break;
                    case CKR.CKR_FUNCTION_CANCELED: errorDesc = CryptokiErrors.FunctionCanceled; break;
                    case CKR.CKR_FUNCTION_NOT_SUPPORTED: errorDesc = CryptokiErrors.FunctionNotSupported; break;
                    case CKR.CKR_MECHANISM_INVALID: errorDesc = CryptokiErrors.MechanismInvalid; break;
                    case CKR.CKR_OPERATION_ACTIVE: errorDesc = CryptokiErrors.OperationActive; break;
                    case CKR.CKR_PIN_INCORRECT: errorDesc = CryptokiErrors.PinIncorrect; break;
                    case CKR.CKR_PIN_INVALID: errorDesc = CryptokiErrors.PinInvalid; break;
                    case CKR.CKR_PIN_LEN_RANGE: errorDesc = CryptokiErrors.PinLenRange; break;
                    case CKR.CKR_PIN_EXPIRED: errorDesc = CryptokiErrors.PinExpired; break;
                    case CKR.CKR_PIN_LOCKED: errorDesc = CryptokiErrors.PinLocked; break;
                    case CKR.CKR_SESSION_COUNT: errorDesc = CryptokiErrors.SessionCount; break;
                    case CKR.CKR_SESSION_PARALLEL_NOT_SUPPORTED: errorDesc = CryptokiErrors.SessionParallerNotSupported; break;
                    case CKR.CKR_TOKEN_NOT_PRESENT: errorDesc = CryptokiErrors.TokenNotPresent; break;
                    case CKR.CKR_TOKEN_NOT_RECOGNIZED: errorDesc = CryptokiErrors.TokenNotRecognized; break;
                    // Codes without their own message fall back to a generic one. The raw message
                    // is only logged.
                    default: errorDesc = CryptokiErrors.DefaultError; break;
                }
            }
            else if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
            {
                errorDesc = ex.InnerException.Message;
            }
            else
            {
                errorDesc = ex.Message;
            }
            return baseMessage + " " + errorDesc;
        }
    }
}
