/*
 * Signs and sends SOAP envelopes, reporting the outcome as a bool plus error text. Each public
 * method returns true on success, or false with errorDesc filled. Sign first loads the certificate
 * and then hands the envelope to EnvelopeHelper.Sign. Send checks its arguments, optionally loads
 * a client certificate, and works out the SOAP version from the envelope's namespaces before it
 * calls EnvelopeHelper.Send. Inside the try blocks, a HandledException passes its message through
 * unchanged, while any other exception is wrapped together with its full ToString text.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    public static class EnvelopeService
    {
        public static bool Sign(string envelope, byte[] certToSign, string password, string signRefId1, string signRefId2, int addTimestampMinutes, out string errorDesc, out string xmlResult)
        {
            errorDesc = null;
            xmlResult = null;
            // Certificate loading sits outside the try block. errorDesc is passed by ref so
            // ReadCertificate can set the reason, and a null result returns false without
            // overwriting it.
            var certificate = Service.ReadCertificate(certToSign, password, ref errorDesc);
            if (certificate == null)
                return false;

            try
            {
                xmlResult = EnvelopeHelper.Sign(envelope, certificate, signRefId1, signRefId2, addTimestampMinutes);
                return true;
            }
            #region catch

            catch (HandledException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                // ex.ToString() carries the exception type and stack trace as well as the message,
                // so unexpected failures arrive with full diagnostics.
                errorDesc = $"Wystąpił błąd podczas podpisu: '{ex.ToString()}'.";
            }
            return false;
            #endregion
        }



        /// <summary>
        /// Checks only envelope, uri, timeout and protocolVersion, and stops at the first failure
        /// with a matching message. The protocol check compares against SecurityProtocolType.Ssl3
        /// (48): 3072 (Tls12) passes, while 0 (SystemDefault) is rejected.
        /// </summary>
        private static bool ValidateParamsToSend(string envelope, string soapAction, string uri, int timeout, int protocolVersion, ref string errorDesc)
        {
            if (!envelope.HasValue(true))
            {
                errorDesc = $"Nie przekazano koperty do wysłania.";
                return false;
            }
            if (!uri.HasValue(true))
            {
                errorDesc = $"Nie przekazano adresu usługi.";
                return false;
            }
            if (timeout <= 0)
            {
                errorDesc = $"Przekazano nieprawidłową wartość parametru timeout.";
                return false;
            }
            if (protocolVersion < (int)SecurityProtocolType.Ssl3)
            {
                errorDesc = $"Przekazano nieprawidłową wartość parametru rodzaju protokołu komunikacji.";
                return false;
            }

            return true;
        }

        public static bool Send(string envelope, string soapAction, string certBase64, string password, string uri, int timeout, int protocolVersion,
            bool skipServerCertificateValidation, bool debugMode, out string errorDesc, out string plainResult)
        {
            errorDesc = null;
            plainResult = null;
            #region try
            try
            {
                if (!ValidateParamsToSend(envelope, soapAction, uri, timeout, protocolVersion, ref errorDesc))
                {
                    return false;
                }

                X509Certificate2 certificate = null;
                // The client certificate is optional. When certBase64 does not pass
                // HasValue(false), certificate stays null and is handed to EnvelopeHelper.Send as
                // null.
                if (certBase64.HasValue(false))
                {
                    certificate = Service.ReadCertificate(certBase64, password, ref errorDesc, true);
                    if (certificate == null)
                        return false;
                }

                // A null result means the namespace check could not identify a SOAP version, and
                // sending needs that version.
                var version = EnvelopeHelper.CheckSoapVersion(envelope);
                if (!version.HasValue)
                {
                    errorDesc = $"Koperta ma niepoprawnie zdefiniowane przestrzenie nazw.";
                    return false;
                }

                // protocolVersion is cast straight to SecurityProtocolType after the lower-bound
                // check, so any value at or above Ssl3 reaches the helper unchanged.
                return EnvelopeHelper.Send(envelope, soapAction, version.Value, certificate, uri, timeout, (SecurityProtocolType)protocolVersion,
                    skipServerCertificateValidation, debugMode, ref errorDesc, ref plainResult);
            }
            #endregion
            #region catch
            catch (HandledException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = $"Wystąpił błąd podczas wysyłania: '{ex.ToString()}'";
            }
            return false;
            #endregion
        }
    }
}
