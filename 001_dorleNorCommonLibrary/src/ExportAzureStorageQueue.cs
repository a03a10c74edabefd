/*
 * Receives and deletes messages on an Azure Storage queue for callers that pass wide strings and
 * read results from out parameters. Each public entry point in ExportAzureStorageQueue logs its
 * label and inputs, writing the certificate, its password and the client secret only as SHA-256
 * hashes. It then forwards to AzureStorageQueueProxy and logs the outputs and the result. The
 * proxy checks the arguments, loads the certificate from Base64 and builds a fresh
 * AzureStorageQueueService for the call. It reports any failure as false plus an error text, and a
 * receive returns its messages as a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using dorleNor.Common.Library;
using dorleNor.Common.Library.Services;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Http;
using System.Security.Principal;
using System.Linq.Expressions;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Eksport funkcji obsługi kolejki Azure Storage Queue
    /// </summary>
    public class ExportAzureStorageQueue
    {
        /// <summary>
        /// One logger is shared by both entry points and is built once from Config.Instance when
        /// the class is first used.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>Pobiera wiadomości z kolejki Azure Storage Queue</summary>
        /// <param name="messages">(OUT) Pobrane wiadomości (JSON)</param>
        public static bool ReceiveMessages(
          [MarshalAs(UnmanagedType.LPWStr)] string queueServiceUri,
          [MarshalAs(UnmanagedType.LPWStr)] string queueName,
          [MarshalAs(UnmanagedType.LPWStr)] string certBase64,
          [MarshalAs(UnmanagedType.LPWStr)] string certPassword,
          [MarshalAs(UnmanagedType.LPWStr)] string tenantId,
          [MarshalAs(UnmanagedType.LPWStr)] string clientId,
          [MarshalAs(UnmanagedType.LPWStr)] string clientSecret,
          int communicationTimeout,
          int visibilityTimeout,
          int maxMessages,
          [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc,
          [MarshalAs(UnmanagedType.LPWStr)] out string messages)
        {
            // Log entries are labelled with this string rather than the method name, so the logs
            // must be searched by it.
            logger.WriteFuncIn("PobierzZKolejkiASQ");
            logger.WriteInParam(nameof(queueServiceUri), queueServiceUri);
            logger.WriteInParam(nameof(queueName), queueName);
            // Secrets are logged as SHA-256 hashes, so equal values can still be matched across
            // log lines without the value itself being written.
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(certPassword), certPassword);
            logger.WriteInParam(nameof(tenantId), tenantId);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParamAsSHA256(nameof(clientSecret), clientSecret);
            logger.WriteInParam(nameof(communicationTimeout), communicationTimeout);
            logger.WriteInParam(nameof(visibilityTimeout), visibilityTimeout);
            logger.WriteInParam(nameof(maxMessages), maxMessages);

            // Arguments go in the proxy's order, which differs from this method's: the tenant and
            // client values come before the certificate, and maxMessages comes before
            // visibilityTimeout. The int visibilityTimeout widens to the proxy's int?, so from
            // here it is never null.
            var ret = AzureStorageQueueProxy.ReceiveMessages(
                queueServiceUri,
                queueName,
                tenantId,
                clientId,
                clientSecret,
                certBase64,
                certPassword,
                communicationTimeout,
                maxMessages,
                visibilityTimeout,
                out errorDesc,
                out messages);

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            // The received messages are written to the log in full, unlike the hashed secrets
            // above.
            logger.WriteOutParam(nameof(messages), messages);
            logger.WriteFuncOut("PobierzZKolejkiASQ", ret);
            return ret;
        }

        /// <summary>
        /// Usuwa wiadomość z kolejki Azure Storage Queue
        /// </summary>
        public static bool DeleteMessage(
          [MarshalAs(UnmanagedType.LPWStr)] string queueServiceUri,
          [MarshalAs(UnmanagedType.LPWStr)] string queueName,
          [MarshalAs(UnmanagedType.LPWStr)] string certBase64,
          [MarshalAs(UnmanagedType.LPWStr)] string certPassword,
          [MarshalAs(UnmanagedType.LPWStr)] string tenantId,
          [MarshalAs(UnmanagedType.LPWStr)] string clientId,
          [MarshalAs(UnmanagedType.LPWStr)] string clientSecret,
          int communicationTimeout,
          [MarshalAs(UnmanagedType.LPWStr)] string messageId,
          [MarshalAs(UnmanagedType.LPWStr)] string popReceipt,
          [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc
        )
        {
            logger.WriteFuncIn("UsunZKolejkiASQ");
            logger.WriteInParam(nameof(queueServiceUri), queueServiceUri);
            logger.WriteInParam(nameof(queueName), queueName);
            logger.WriteInParamAsSHA256(nameof(certBase64), certBase64);
            logger.WriteInParamAsSHA256(nameof(certPassword), certPassword);
            logger.WriteInParam(nameof(tenantId), tenantId);
            logger.WriteInParam(nameof(clientId), clientId);
            logger.WriteInParamAsSHA256(nameof(clientSecret), clientSecret);
            logger.WriteInParam(nameof(communicationTimeout), communicationTimeout);
            logger.WriteInParam(nameof(messageId), messageId);
            logger.WriteInParam(nameof(popReceipt), popReceipt);

            // The proxy's parameter order is used here too. errorDesc carries its text whether the
            // call failed in validation, in certificate loading or in the delete itself.
            var ret = AzureStorageQueueProxy.DeleteMessage(
                queueServiceUri,
                queueName,
                tenantId,
                clientId,
                clientSecret,
                certBase64,
                certPassword,
                communicationTimeout,
                messageId,
                popReceipt,
                out errorDesc
            );

            logger.WriteOutParam(nameof(errorDesc), errorDesc);
            logger.WriteFuncOut("UsunZKolejkiASQ", ret);
            return ret;
        }
    }

    /// <summary>
    /// Does the work behind the exported methods. It validates, reads the certificate and then
    /// talks to the queue, reporting errors as false with errorDesc instead of throwing.
    /// </summary>
    public static class AzureStorageQueueProxy
    {
        /// <summary>Pobiera wiadomości z kolejki Azure Storage Queue</summary>
        /// <param name="messages">(OUT) Pobrane wiadomości (JSON)</param>
        public static bool ReceiveMessages(
           string queueServiceUri,
           string queueName,
           string tenantId,
           string clientId,
           string clientSecret,
           string certBase64,
           string certPassword,
           int communicationTimeout,
           int maxMessages,
           int? visibilityTimeout,
           out string errorDesc,
           out string messages)
        {
            // Both out values start as null, so an early return leaves messages null. The
            // validators also rely on errorDesc starting empty.
            errorDesc = null;
            messages = null;

            try
            {
                // The checks run before the certificate is read, so bad arguments fail before any
                // decoding or network work. Each validator writes errorDesc itself.
                if (!ValidateConnectionParams(queueServiceUri, queueName, tenantId, clientId, clientSecret, communicationTimeout, ref errorDesc)) return false;
                if (!ValidateReceiveMessagesParams(maxMessages, visibilityTimeout, ref errorDesc)) return false;

                // A null certificate means loading failed, and the error text is whatever
                // ReadCertificate wrote through the ref parameter.
                var certificate = CertificateHelper.ReadCertificate(certBase64, certPassword, ref errorDesc, true, true, 1);
                if (certificate == null) return false;

                // Zero is mapped to null, so the service receives no visibility timeout instead of
                // 0. Negatives were rejected above, which leaves only null or a positive value
                // here.
                if (visibilityTimeout == 0) visibilityTimeout = null;

                var service = new AzureStorageQueueService(
                    queueServiceUri, 
                    queueName, 
                    tenantId,
                    clientId,
                    clientSecret,
                    certificate,
                    communicationTimeout);

                var receivedMessages = service.ReceiveMessages(maxMessages, visibilityTimeout);
                // A null result from the service gives a null messages string but still returns
                // true, so a caller must not treat null messages as failure.
                messages = receivedMessages != null ? Utils.SerializeJson(receivedMessages, null) : null;
                return true;
            }
            catch (HandledException ex) { errorDesc = ex.Message; }
            catch (Exception ex) { errorDesc = ex.ToString(); }

            return false;
        }

        /// <summary>
        /// Usuwa wiadomość z kolejki Azure Storage Queue
        /// </summary>
        public static bool DeleteMessage(
            string queueServiceUri,
            string queueName,
            string tenantId,
            string clientId,
            string clientSecret,
            string certBase64,
            string certPassword,
            int communicationTimeout,
            string messageId,
            string popReceipt,
            out string errorDesc)
        {
            errorDesc = null;

            try
            {
                if (!ValidateConnectionParams(queueServiceUri, queueName, tenantId, clientId, clientSecret, communicationTimeout, ref errorDesc)) return false;
                if (!ValidateDeleteMessageParams(messageId, popReceipt, ref errorDesc)) return false;

                var certificate = CertificateHelper.ReadCertificate(certBase64, certPassword, ref errorDesc, true, true, 1);
                if (certificate == null) return false;

                var service = new AzureStorageQueueService(
                    queueServiceUri, 
                    queueName, 
                    tenantId,
                    clientId,
                    clientSecret,
                    certificate,
                    communicationTimeout);

                // The proxy returns true only if this delete does not throw. Both the id and the
                // pop receipt must come from an earlier receive.
                service.DeleteMessage(messageId, popReceipt);
                return true;
            }
            catch (HandledException ex) { errorDesc = ex.Message; }
            catch (Exception ex) { errorDesc = ex.ToString(); }

            return false;
        }

        #region Walidacja

        /// <summary>
        /// The else-if chain stops at the first missing value, so one call reports only one
        /// problem. The checks run in order: URI, queue name, tenant, client id, client secret,
        /// then timeout. A communicationTimeout of 0 is rejected just like a negative one.
        /// </summary>
        private static bool ValidateConnectionParams(
            string queueServiceUri,
            string queueName,
            string tenantId,
            string clientId,
            string clientSecret,
            int communicationTimeout,
            ref string errorDesc)
        {
            if (!Utils.HasValue(queueServiceUri, true)) errorDesc = "Brak wartości dla adresu usługi kolejkowej";
            else if (!Utils.HasValue(queueName, true)) errorDesc = "Brak wartości dla nazwy kolejki";
            else if (!Utils.HasValue(tenantId, true)) errorDesc = "Brak wartości dla identyfikatora tenanta";
            else if (!Utils.HasValue(clientId, true)) errorDesc = "Brak wartości dla identyfikatora klienta";
            else if (!Utils.HasValue(clientSecret, true)) errorDesc = "Brak wartości dla hasla klienta";
            else if (communicationTimeout <= 0) errorDesc = "Błędna wartość dla timeoutu";

            // Success means errorDesc still holds no value, which works only because the callers
            // reset errorDesc to null first.
            return !Utils.HasValue(errorDesc, false);
        }

        private static bool ValidateReceiveMessagesParams(
            int maxMessages,
            int? visibilityTimeout,
            ref string errorDesc)
        {
            // Both checks always run, so when both fail the visibility message overwrites this
            // one. For example, maxMessages 40 with visibilityTimeout -5 reports only the
            // visibility error. The range is inclusive, so 32 passes and 33 fails.
            if (maxMessages < 1 || maxMessages > 32) errorDesc = "Błędna wartość liczby wiadomości do pobrania (dopuszczalny zakres 1 - 32)";
            // A null visibilityTimeout compares as false against 0 and so passes.
            if (visibilityTimeout < 0) errorDesc = "Błędna wartość dla niewidoczności wiadomości";

            return !Utils.HasValue(errorDesc, false);
        }

        private static bool ValidateDeleteMessageParams(
            string messageId,
            string popReceipt,
            ref string errorDesc)
        {
            // The message id is checked first, and a missing pop receipt is reported only when the
            // id is present.
            if (!Utils.HasValue(messageId, true)) errorDesc = "Brak wartości dla identyfikatora wiadomości";
            else if (!Utils.HasValue(popReceipt, true)) errorDesc = "Brak wartości dla identyfikatora pobrania";

            return !Utils.HasValue(errorDesc, false);
        }

        #endregion
    }
}
