/*
 * Wraps the PKCS#11 token service so callers get a result, or null plus a readable error, instead
 * of an exception. SignData and GetCertificates forward to PKCSTokenService. HandleException turns
 * any exception into a message made of a fixed Polish prefix and a detail text. For Cryptoki
 * errors the detail is chosen by the return value; for other exceptions it comes from the
 * exception's own message. SignData retries signing once when the token reports
 * CKR_FUNCTION_FAILED.
 */
using Net.Pkcs11Interop.Common;
using System;
using System.Collections.Generic;

namespace dorleNor.Common.Library
{
	public static class PKCSProxy
	{
		private static readonly Logger logger = Logger.GetInstance(Config.Instance);

		/// <summary>
		/// Returns the signature bytes on success, leaving errorDesc untouched; on failure returns
		/// null and sets errorDesc.
		/// </summary>
		public static byte[] SignData(byte[] data, string tokenPin, PKCSTokenService service, PKCSCertInfo certInfo, ref string errorDesc)
		{
			try
			{
				return service.SignData(data, certInfo, tokenPin);
			}
			catch (Pkcs11Exception ex)
				when (ex.RV == CKR.CKR_FUNCTION_FAILED)
			{
				// A CKR_FUNCTION_FAILED on the first attempt triggers exactly one more identical
				// call; if that also throws, the second exception, not the first, decides the
				// error text.
				try
				{
					return service.SignData(data, certInfo, tokenPin);
				}
				catch (Exception e)
				{
					errorDesc = HandleException(e, "Wystąpił błąd podczas wyliczania podpisu.");
				}
			}
			catch (Exception ex)
			{
				errorDesc = HandleException(ex, "Wystąpił błąd podczas wyliczania podpisu.");
			}
			// Reached only after an error text has been written to errorDesc.
			return null;
		}

		/// <summary>
		/// The service can report problems through errorDesc itself; this wrapper overwrites
		/// errorDesc and returns null only when the call throws.
		/// </summary>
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
		/// For a Pkcs11Exception the detail comes from the CryptokiErrors resources keyed by RV,
		/// with DefaultError for any code not listed. Other exceptions use the inner exception's
		/// message when it is non-empty, else their own message.
		/// </summary>
		private static string HandleException(Exception ex, string baseMessage)
		{
			string message = string.Empty;

			if (ex is Pkcs11Exception pkcs11Error)
			{
				logger.WriteInfo("Wystąpił błąd operacji: " + pkcs11Error.Message);

				switch (pkcs11Error.RV)
				{
					case CKR.CKR_FUNCTION_FAILED:
						message = Resources.CryptokiErrors.FunctionFailed;
						break;

					case CKR.CKR_DEVICE_ERROR:
						message = Resources.CryptokiErrors.DeviceError;
						break;

					case CKR.CKR_DEVICE_MEMORY:
						message = Resources.CryptokiErrors.DeviceMemory;
						break;

					case CKR.CKR_DEVICE_REMOVED:
					// An invalid session handle gets the same message as a removed device.
					case CKR.CKR_SESSION_HANDLE_INVALID:
						message = Resources.CryptokiErrors.DeviceRemoved;
						break;

					case CKR.CKR_FUNCTION_CANCELED:
						message = Resources.CryptokiErrors.FunctionCanceled;
						break;

					case CKR.CKR_FUNCTION_NOT_SUPPORTED:
						message = Resources.CryptokiErrors.FunctionNotSupported;
						break;

					case CKR.CKR_MECHANISM_INVALID:
						message = Resources.CryptokiErrors.MechanismInvalid;
						break;

					case CKR.CKR_OPERATION_ACTIVE:
						message = Resources.CryptokiErrors.OperationActive;
						break;

					case CKR.CKR_PIN_INCORRECT:
						message = Resources.CryptokiErrors.PinIncorrect;
						break;

					case CKR.CKR_PIN_INVALID:
						message = Resources.CryptokiErrors.PinInvalid;
						break;

					case CKR.CKR_PIN_LEN_RANGE:
						message = Resources.CryptokiErrors.PinLenRange;
						break;

					case CKR.CKR_PIN_EXPIRED:
						message = Resources.CryptokiErrors.PinExpired;
						break;

					case CKR.CKR_PIN_LOCKED:
						message = Resources.CryptokiErrors.PinLocked;
						break;

					case CKR.CKR_SESSION_COUNT:
						message = Resources.CryptokiErrors.SessionCount;
						break;

					case CKR.CKR_SESSION_PARALLEL_NOT_SUPPORTED:
						message = Resources.CryptokiErrors.SessionParallerNotSupported;
						break;

					case CKR.CKR_TOKEN_NOT_PRESENT:
						message = Resources.CryptokiErrors.TokenNotPresent;
						break;

					case CKR.CKR_TOKEN_NOT_RECOGNIZED:
						message = Resources.CryptokiErrors.TokenNotRecognized;
						break;

					default:
						message = Resources.CryptokiErrors.DefaultError;
						break;
				}
			}
			else
			{
				if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
				{
					message = ex.InnerException.Message;
				}
				else
				{
					message = ex.Message;
				}
			}

			// Example: a wrong PIN yields the base message, one space, then the PinIncorrect
			// resource text.
			return $"{baseMessage} {message}";
		}
	}
}
