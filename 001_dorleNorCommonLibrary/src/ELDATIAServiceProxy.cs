/*
 * Exposes ELDATIA web-service operations as static methods whose results come back as a bool plus
 * out strings, so callers never have to handle a result object or an exception. Each public method
 * wraps its service call in a lambda and hands it to a generic helper. The helper decodes the
 * client certificate, builds a new service object for that single call, runs the lambda and copies
 * the answer's fields into the out parameters through a RewriteResult overload. Bulk operations go
 * through ELDATIAMixedBulkService and single-pack operations through ELDATIASinglePackService. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using dorleNor.Common.Library.ELDATIA;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Zewnętrzna klasa pośrednicząca pomiędzy aplikacją a usługami ELDATIA - eksportuje metody obsługujące usługi sieciowe
    /// </summary>
    public static class ELDATIAServiceProxy
    {
        #region Helpers

        /// <summary>
        /// Copies the five fields shared by every answer and returns its IsSentSuccess flag. The
        /// parameters are ref because the generic helpers have already set them to null. A null
        /// result throws HandledException instead of returning. The helpers catch it in the same
        /// try block, so the caller gets false and the Polish message in errorDesc.
        /// </summary>
        private static bool RewriteResult(BasicResult result, ref string nmvsOperationId, ref string notificationDesc, ref string notificationCode, ref string errorDesc, ref string errorCode)
        {
            if (result != null)
            {
                nmvsOperationId = result.NMVSOperationId;
                notificationDesc = result.NotificationDesc;
                notificationCode = result.NotificationCode;
                errorDesc = result.ErrorMessage;
                errorCode = result.ErrorCode;
                return result.IsSentSuccess;
            }
            else throw new HandledException("Podczas przepisywania odpowiedzi z systemu doszło do przekazania pustego obiektu rezultatu");
        }

        /// <summary>
        /// Bulk-result variant of the overload above. It also hands out result.Items. That is a
        /// reference assignment, so the caller gets the very list the result holds, and null if
        /// Items is null. If the result itself is null it throws before items is assigned, so the
        /// caller's variable keeps the value it had before the call.
        /// </summary>
        private static bool RewriteResult(MixedBulkResult result, ref string nmvsOperationId, ref string notificationDesc, ref string notificationCode,
            ref string errorDesc, ref string errorCode, out List<BulkItemResult> items)
        {
            if (result != null)
            {
                nmvsOperationId = result.NMVSOperationId;
                notificationDesc = result.NotificationDesc;
                notificationCode = result.NotificationCode;
                errorDesc = result.ErrorMessage;
                errorCode = result.ErrorCode;
                items = result.Items;
                return result.IsSentSuccess;
            }
            else throw new HandledException("Podczas przepisywania odpowiedzi z systemu doszło do przekazania pustego obiektu rezultatu");
        }

        /// <summary>
        /// Shared body for bulk calls that return only a BasicResult. It reads the client
        /// certificate, builds a fresh ELDATIAMixedBulkService for this single call and runs
        /// methodFunc on it. Every failure ends as false with a text in errorDesc, so no exception
        /// reaches the caller.
        /// </summary>
        private static bool CallGenericMixedBulk(
            System.Func<ELDATIAMixedBulkService, BasicResult> methodFunc,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode)
        {
            // C# requires every out parameter to be assigned on each path, including the early
            // return and the catch blocks, so all five start as null. Any field that is never
            // filled reaches the caller as null.
            nmvsOperationId = errorDesc = errorCode = notificationCode = notificationDesc = null;
            try
            {
                X509Certificate2 cert;
                // errorDesc is passed by ref so ReadCertificate can write its own reason into it.
                // When no certificate comes back, the method returns false without contacting the
                // service and leaves that text in errorDesc.
                cert = Service.ReadCertificate(certBase64, certPassword, ref errorDesc);
                if (cert == null) return false;

                // A new service object is created on each call from the environment mode,
                // certificate, credentials, software version and URL. Nothing is cached, so the
                // next call reads the certificate again.
                ELDATIAMixedBulkService eldatia = new ELDATIAMixedBulkService(envConfigMode, cert, clientId, userId, password, softVersion, url);

                // methodFunc is the lambda built by the public method, such as
                // SubmitBulkTransaction. Example: if it returns null, RewriteResult throws
                // HandledException, which the first catch turns into errorDesc = its message, and
                // the method ends at the return false below. Otherwise the answer's IsSentSuccess
                // is returned, while the error fields may still carry what the service reported.
                return RewriteResult(methodFunc(eldatia), ref nmvsOperationId, ref notificationDesc, ref notificationCode, ref errorDesc, ref errorCode);
            }
            catch (HandledException hex) { errorDesc = hex.Message; }
            catch (Exception ex) { errorDesc = ex.ToString(); }
            // Reached only through a catch. A HandledException gives just its message, and any
            // other exception gives ToString(), type and stack trace included. The
            // HandledException catch must stay above the general one, because the compiler rejects
            // a derived-type catch placed after a catch of Exception.
            return false;
        }

        /// <summary>
        /// Same flow as CallGenericMixedBulk, but for calls whose answer is a MixedBulkResult with
        /// per-item results. It therefore adds the items out parameter.
        /// </summary>
        private static bool CallGenericMixedBulkResult(
            System.Func<ELDATIAMixedBulkService, MixedBulkResult> methodFunc,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out List<BulkItemResult> items)
        {
            nmvsOperationId = errorDesc = errorCode = notificationCode = notificationDesc = null;
            // items starts as an empty list. Every failure path (unreadable certificate, null
            // result, exception) then hands the caller an empty list rather than null. Only a
            // successful rewrite replaces it with result.Items.
            items = new List<BulkItemResult>();
            try
            {
                X509Certificate2 cert;
                cert = Service.ReadCertificate(certBase64, certPassword, ref errorDesc);
                if (cert == null) return false;

                ELDATIAMixedBulkService eldatia = new ELDATIAMixedBulkService(envConfigMode, cert, clientId, userId, password, softVersion, url);

                // Passing out items lets RewriteResult overwrite the list with the service's
                // items. If RewriteResult throws first, the empty list from above remains.
                return RewriteResult(methodFunc(eldatia), ref nmvsOperationId, ref notificationDesc, ref notificationCode, ref errorDesc, ref errorCode, out items);
            }
            catch (HandledException hex) { errorDesc = hex.Message; }
            catch (Exception ex) { errorDesc = ex.ToString(); }
            // Reached only after one of the catches has filled errorDesc; items is still the empty
            // list.
            return false;
        }
        #endregion Helpers
        #region Interface functions
        /// <summary>
        /// 4.1.1.2.Raportowanie partii [SubmitBulkTransaction]
        /// </summary>
        /// <param name="bulkData">Lista z danymi o całej partii</param>
        /// <param name="operationId">Identyfikator operacji</param>
        /// <param name="softVersion">W pełni określona wersja oprogramowania (wg. wzoru 'nazwa''opcjonalny znak''wersja''build').</param>
        /// <param name="url">String wskazujący adres usługi sieciowej. Wyraża się jako łancuch znaków miękkiego kodowania UTF-8.</param>
        /// <param name="envConfigMode">Parametry środowiska testowego (0), lub produkcyjnego (1). ( InConfigMode )</param>
        /// <param name="certBase64">Certyfikat klienta w postaci sekwencji bajtów base 64 </param>
        /// <param name="certPassword">Hasło do klucza prywatnego certyfikatu klienta. </param>
        /// <param name="clientId">Id klienta w systemie ELDATIA.</param>
        /// <param name="userId">Identyfikator użytkownika wystawiającego żądanie. </param>
        /// <param name="nmvsOperationId">Identyfikator operacji (UUID) zwrócony przez usługę po przetworzeniu żądania. </param>
        /// <param name="notificationDesc">Jeśli wynik nie jest wynikiem końcowym, w tym polu zwrócony może zostać dodatkowy komentarz. Treść komunikatu przeznaczona jest dla użytkownika. </param>
        /// <param name="errorDesc">Jeśli wystąpił błąd, w tym polu zwrócony zostanie komunikat go opisujący. Treść komunikatu przeznaczona jest dla użytkownika. </param>
        /// <param name="errorCode">Kod błędu, jeśli wystąpił. </param>
        public static bool SubmitBulkTransaction(
            List<BulkData> bulkData,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode)
        {
            // The lambda captures bulkData and operationId and runs only once the helper has built
            // the service. Certificate handling, error capture and filling the out parameters are
            // all left to CallGenericMixedBulk.
            return CallGenericMixedBulk((eldatia => eldatia.SubmitBulkTransaction(bulkData, operationId)), softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode);
        }
        /// <summary>
        /// 4.1.1.3.Pobranie wyniku operacji w partii [RequestBulkTransactionResult]
        /// </summary>
        public static bool RequestBulkTransactionResult(
            string returnResultOperationId,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out List<BulkItemResult> items)
        {
            // returnResultOperationId and operationId go to the service in this order. On success,
            // items holds the per-item results from the answer. On any failure it is the empty
            // list created in the helper.
            return CallGenericMixedBulkResult((eldatia => eldatia.RequestBulkTransactionResult(returnResultOperationId, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId,
                out notificationDesc, out notificationCode, out errorDesc, out errorCode, out items);
        }
        #endregion

        #region SinglePack
        #region helpers 
        /// <summary>
        /// Single-pack variant. The five common fields are delegated to the BasicResult overload,
        /// whose return value is discarded. The method then adds state, stateReason,
        /// intermarketFlag and NHRN and returns result.IsSentSuccess itself.
        /// </summary>
        private static bool RewriteResult(SinglePackResult result, ref string nmvsOperationId, ref string notificationDesc, ref string notificationCode,
    ref string errorDesc, ref string errorCode, ref string state, ref string stateReason, ref string intermarketFlag, ref string NHRN)
        {
            if (result != null)
            {
                RewriteResult((BasicResult)result, ref nmvsOperationId, ref notificationDesc, ref notificationCode, ref errorDesc, ref errorCode);
                state = result.State;
                stateReason = result.StateReason;
                // IntermarketFlag can be without a value. Then intermarketFlag becomes null.
                // Otherwise it becomes the upper-cased text of the value, so a value whose text is
                // "True" is reported as "TRUE".
                intermarketFlag = result.IntermarketFlag != null ? result.IntermarketFlag.Value.ToString().ToUpper() : null;
                NHRN = result.NHRN;
                return result.IsSentSuccess;
            }
            else throw new HandledException("Podczas przepisywania odpowiedzi z systemu doszło do przekazania pustego obiektu rezultatu");
        }

        /// <summary>
        /// Generic body for single-pack operations. Apart from the nine out strings it follows the
        /// same certificate, service-construction and error-capture path as CallGenericMixedBulk.
        /// </summary>
        private static bool CallGenericSinglePack(
            System.Func<ELDATIASinglePackService, SinglePackResult> methodFunc,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // All nine out parameters start as null, which the compiler requires for the early
            // return and the catch paths. State fields not filled by a successful answer therefore
            // reach the caller as null.
            nmvsOperationId = errorDesc = errorCode = notificationCode = notificationDesc = state = stateReason = intermarketFlag = NHRN = null;
            try
            {
                X509Certificate2 cert;
                cert = Service.ReadCertificate(certBase64, certPassword, ref errorDesc);
                if (cert == null) return false;

                // A new ELDATIASinglePackService is built for this one call from the same
                // connection arguments that the bulk helpers use.
                ELDATIASinglePackService eldatia = new ELDATIASinglePackService(envConfigMode, cert, clientId, userId, password, softVersion, url);

                // A null answer makes RewriteResult throw HandledException, which lands in the
                // catch below. The caller then sees false with the message in errorDesc and all
                // state fields null.
                return RewriteResult(methodFunc(eldatia),
                    ref nmvsOperationId, ref notificationDesc, ref notificationCode, ref errorDesc, ref errorCode, ref state, ref stateReason, ref intermarketFlag,
                    ref NHRN);
            }
            catch (HandledException hex) { errorDesc = hex.Message; }
            catch (Exception ex) { errorDesc = ex.ToString(); }
            // Only the catch paths arrive here; errorDesc already holds the message or the
            // exception text.
            return false;
        }
        #endregion
        /// <summary>
        /// 4.1.2.1.Weryfikacja numeru seryjnego [Verify]
        /// </summary>
        public static bool Verify(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // The pack identifiers and operationId are captured by the lambda; all connection and
            // result handling is done by CallGenericSinglePack.
            return CallGenericSinglePack(
                (eldatia => eldatia.Verify(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
        }

        /// <summary>
        /// 4.1.2.2.Wydanie [Dispense]
        /// </summary>
        public static bool Dispense(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // Same shape as Verify; only the service method called differs.
            return CallGenericSinglePack(
                (eldatia => eldatia.Dispense(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
        }

        /// <summary>
        /// 4.1.2.3.Wydanie – wycofanie [UndoDispense]
        /// </summary>
        public static bool UndoDispense(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId, string undoOperationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // undoOperationId is passed to the service before operationId, the reverse of this
            // method's own parameter order. Keep this order when editing the lambda.
            return CallGenericSinglePack(
                (eldatia => eldatia.UndoDispense(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
        }

        /// <summary>
        /// 4.1.2.4.Zniszczenie [Destroy]
        /// </summary>
        public static bool Destroy(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // Same shape as Verify, calling the service's Destroy with the same six arguments.
            return CallGenericSinglePack(
                (eldatia => eldatia.Destroy(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
        }

        /// <summary>
        /// 4.1.2.5.Proste [Simple]
        /// </summary>
        public static bool Simple(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            // Same shape as Verify, calling the service's Simple.
            return CallGenericSinglePack(
                (eldatia => eldatia.Simple(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
        }

        /// <summary>
        /// 4.1.2.6.Proste – wycofanie [UndoSimple]
        /// </summary>
        public static bool UndoSimple(
            bool isGTIN,
            string productNumber,
            string expirationDate,
            string serialNumber,
            string batch,
            string operationId, string undoOperationId,
            string softVersion,
            string url, int envConfigMode,
            string certBase64, string certPassword,
            string clientId, string userId, string password,
            out string nmvsOperationId,
            out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN
            )
        {
            // As in UndoDispense, undoOperationId comes before operationId in the call to the
            // service's UndoSimple.
            return CallGenericSinglePack(
                (eldatia => eldatia.UndoSimple(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId, operationId)),
                softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag,
                out NHRN);
        }
        #endregion SinglePack
    }
}
