/*
 * Submits a list of mixed pack operations to the register as one bulk transaction and later
 * fetches the outcome for each pack. SubmitBulkTransaction validates every BulkData item, which
 * also fills in its Type, then builds one transaction entry per item and sends them all under a
 * single header. That reply only reports whether the batch was taken, along with its
 * NMVSOperationId. The caller then passes that id to RequestBulkTransactionResult, whose reply
 * becomes a MixedBulkResult with one BulkItemResult per returned transaction. Every call builds a
 * new service client, using credentials and the certificate from the base class.
 */
using dorleNor.Common.Library.ELDATIA.MixedBulkServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library.ELDATIA
{
    /// <summary>
    /// One operation in a bulk submission. The caller fills in every field except Type, which
    /// ValidateOperationParams derives from OperationType and CreateRequestBody then reads.
    /// </summary>
    public class BulkData
    {
        /// <summary> Typ operacji: G110, G120, G130 lub G150 </summary>
        public string OperationType { get; set; }
        /// <summary> Pole wyliczane na podstawie BulkData.OperationType </summary>
        public CatalogUseCaseMixed_Type? Type { get; set; }
        /// <summary> True GTIN, False NDC </summary>
        public bool IsGTIN { get; set; }
        /// <summary> Wartość kodu GTIN lub NDC </summary>
        public string ProductNumber { get; set; }
        /// <summary> Data ważności </summary>
        public string ExpirationDate { get; set; }
        /// <summary> Numer seryjny w postaci tekstowej </summary>
        public string SerialNumber { get; set; }
        /// <summary> Partia produktu </summary>
        public string Batch { get; set; }
        /// <summary> Parametr ClientTrxId unikalny </summary>
        public string OperationId { get; set; }
        /// <summary> Wymagany w przypadku operacji G120 i G150 - Parametr ClientTrxId podany w poprzedniej transakcji </summary>
        public string UndoOperationId { get; set; }
    }
    /// <summary>
    /// Summary of a bulk reply. It inherits NMVSOperationId, ErrorCode and ErrorMessage from
    /// BasicItemBulkResult and adds the first header notification and the sent flag.
    /// </summary>
    public class BasicResult : BasicItemBulkResult
    {
        /// <summary> Opis komunikatu zwrotnego </summary>
        public string NotificationDesc { get; set; }
        /// <summary> Kod wskazujący rodzaj zwróconej do nadawcy informacji (notyfikacji) </summary>
        public string NotificationCode { get; set; }
        /// <summary> Informacja czy komunikat został wysłany pomyślnie </summary>
        public bool IsSentSuccess { get; set; }
    }


    public class ELDATIAMixedBulkService : ELDATIAService
    {
        /// <summary>
        /// Konstruktor klasy MixedBulkService
        /// </summary>
        /// <param name="envConfigMode">EnvironmentConfigModes.Production, EnvironmentConfigModes.Test</param>
        /// <param name="cert">cert</param>
        /// <param name="clientId">Identyfikator podmiotu uprawnionego przekazywany przez profil podmiotu uprawnionego w ramach procesu rejestracji,
        /// wykorzystywany do identyfikacji systemu podmiotu uprawnionego wykonującego poszczególne operacje logistyczne</param>
        /// <param name="userId">Identyfikator użytkownika przekazywany przez profil użytkownika w ramach procesu rejestracji,
        /// wykorzystywany do identyfikacji użytkownika systemu NMVS i wykonującego poszczególne operacje logistyczne</param>
        /// <param name="password">Hasło do systemu przekazywane przez profil użytkownika w ramach procesu rejestracji</param>
        /// <param name="softVersion">Wersja oprogramowania przekazywana w nagłówku żądania</param>
        /// <param name="url">Adres usługi (opcjonalny)</param>
        public ELDATIAMixedBulkService(int envConfigMode, X509Certificate2 cert, string clientId, string userId, string password, string softVersion, string url = null) : base(ParseEnvConfig(envConfigMode), cert, clientId, userId, password, softVersion, url) { }



        #region PRIVATE METHODS

        /// <summary>
        /// Generic over the reply type because the submit call and the result call return different
        /// types. Each call gets a new MixedBulkServicesClient on the MixedBulk endpoint,
        /// configured before the delegate runs, all inside the base GetResult.
        /// </summary>
        private T ServiceMethodCaller<T>(Func<MixedBulkServicesClient, T> serviceCallFunc) where T : class
        {
            return this.GetResult<T>(() =>
            {
                var client = new MixedBulkServicesClient(GetBinding(), GetEndpointAddress(UrlTypes.MixedBulk));
                this.ConfigureServiceClient(client);
                // The client is released after the call, whether it succeeded or threw.
                try
                {
                    return serviceCallFunc(client);
                }
                finally
                {
                    client.Abort();
                }
            });
        }



        /// <summary>
        /// Reads a submit reply: the header notification, the register transaction id, and the body
        /// ReturnCode when both the body and its ReturnCode exist. This reply holds no item
        /// outcomes. A null reply still returns IsSentSuccess true with every other field empty.
        /// </summary>
        private BasicResult ReadResponse(O2_Bulk_Type response)
        {
            try
            {
                var result = new BasicResult();
                result.IsSentSuccess = true;

                if (response == null)
                    return result;


                if (response.Header != null)
                {
                    if (response.Header.Notification.AnyLazy())
                    {
                        result.NotificationDesc = response.Header.Notification.First().notificationDesc;
                        result.NotificationCode = response.Header.Notification.First().notificationCode.ToString();
                    }

                    if (response.Header.Transaction != null)
                    {
                        result.NMVSOperationId = response.Header.Transaction.NMVSTrxId;
                    }
                }

                if (response.Body != null && response.Body.ReturnCode != null)
                {
                    result.ErrorCode = response.Body.ReturnCode.code.ToString();
                    result.ErrorMessage = response.Body.ReturnCode.desc;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new HandledException($"Wystąpił błąd podczas parsowania odpowiedzi z serwisu ELDATIA: {ex.Message}.");
            }
        }


        /// <summary>
        /// Reads a bulk result reply. Items is created before the null check, so the caller gets an
        /// empty list rather than null when the reply is null or has no transactions. Entries are
        /// added in TrxList order, which follows the reply rather than the submitted BulkData list.
        /// </summary>
        private MixedBulkResult ReadResponse(O5_ResultMixedBulk_Type response)
        {
            try
            {
                var result = new MixedBulkResult();
                result.Items = new List<BulkItemResult>();
                result.IsSentSuccess = true;

                if (response == null)
                    return result;


                if (response.Header != null)
                {
                    if (response.Header.Notification.AnyLazy())
                    {
                        result.NotificationDesc = response.Header.Notification.First().notificationDesc;
                        result.NotificationCode = response.Header.Notification.First().notificationCode.ToString();
                    }

                    if (response.Header.Transaction != null)
                    {
                        result.NMVSOperationId = response.Header.Transaction.NMVSTrxId;
                    }
                }

                if (response.Body != null)
                {
                    //konsolidowana lista wyników z transakcji
                    if (response.Body.TrxList.AnyLazy())
                    {
                        foreach (var item in response.Body.TrxList)
                        {
                            var itemResult = new BulkItemResult();
                            // The enum member name becomes the text; for example, reqType G120
                            // becomes "G120".
                            itemResult.OperationType = item.reqType.ToString();

                            if (item.Transaction != null)
                            {
                                itemResult.NMVSOperationId = item.Transaction.NMVSTrxId;
                                // ClientOperationId returns the per-item ClientTrxId, which lets a
                                // caller match an outcome to the OperationId it set on a BulkData.
                                itemResult.ClientOperationId = item.Transaction.ClientTrxId;
                            }

                            if (item.Pack != null)
                            {
                                itemResult.SerialNumber = item.Pack.sn;
                                itemResult.State = item.Pack.state.ToString();
                                if (item.Pack.Reason.AnyLazy())
                                    itemResult.StateReason = item.Pack.Reason.First().ToString();


                                // Each item's outcome sits in its own Pack ReturnCode, separate
                                // from the body-level ReturnCode read below, so an item error does
                                // not appear in the result's own ErrorCode.
                                if (item.Pack.ReturnCode != null)
                                {
                                    itemResult.ErrorCode = item.Pack.ReturnCode.code.ToString();
                                    itemResult.ErrorMessage = item.Pack.ReturnCode.desc;
                                }

                                itemResult.SerialNumber = item.Pack.sn; 
                            }

                            if (item.Product != null)
                            {
                                if (item.Product.ProductCode != null)
                                {
                                    // IsGTIN is derived back from the scheme: GTIN gives true and
                                    // any other scheme gives false.
                                    itemResult.IsGTIN = item.Product.ProductCode.scheme == CatalogProductSchema_Type.GTIN;
                                    itemResult.ProductNumber = item.Product.ProductCode.Value;
                                }

                                if (item.Product.Batch != null)
                                {
                                    itemResult.Batch = item.Product.Batch.Id;
                                    itemResult.ExpirationDate = item.Product.Batch.ExpDate;
                                }

                                // BulkItemResult.IntermarketFlag is nullable, so it stays null
                                // when the reply does not mark the flag as specified.
                                if (item.Product.IntermarketFlagSpecified)
                                    itemResult.IntermarketFlag = item.Product.IntermarketFlag;

                                itemResult.NHRN = item.Product.NHRN;
                            }

                            result.Items.Add(itemResult);
                        }
                    }


                    // The body-level ReturnCode covers the result request as a whole and is stored
                    // on MixedBulkResult, not on any item.
                    if (response.Body.ReturnCode != null)
                    {
                        result.ErrorCode = response.Body.ReturnCode.code.ToString();
                        result.ErrorMessage = response.Body.ReturnCode.desc;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // As in the submit reader, a reading failure becomes a HandledException holding
                // only the original message.
                throw new HandledException($"Wystąpił błąd podczas parsowania odpowiedzi z serwisu ELDATIA: {ex.Message}.");
            }
        }
        #endregion

        #region COMMON METHODS

        /// <summary>
        /// Checks the whole list before anything is sent and stops at the first bad item. An empty
        /// list is rejected. Each OperationType is upper-cased and parsed, so "g120" is accepted as
        /// G120, and only G110, G120, G130 and G150 pass. G120 and G150 items are also validated
        /// together with UndoOperationId. Items before a failing one already have Type set when the
        /// exception leaves.
        /// </summary>
        protected void ValidateOperationParams(List<BulkData> items)
        {
            if (!items.AnyLazy())
                throw new HandledException("Pusta lista operacji");

            foreach (var item in items)
            {

                if (!item.OperationType.HasValue(true))
                    throw new HandledException("Pusty typ operacji");

                // Enum.TryParse also accepts numeric text, but any value parsed that way must
                // still pass the In check below against the four listed members.
                if (!Enum.TryParse(item.OperationType.ToUpper(), out CatalogUseCaseMixed_Type grp))
                    throw new HandledException($"Nieprawidłowy typ operacji '{item.OperationType}'");

                if (!grp.In(CatalogUseCaseMixed_Type.G110, CatalogUseCaseMixed_Type.G120, CatalogUseCaseMixed_Type.G130, CatalogUseCaseMixed_Type.G150))
                    throw new HandledException($"Operacja '{item.OperationType}' jest poza obsługiwanym zakresem.");

                // CreateRequestBody reads x.Type.Value, so every item has to pass through here
                // before the body is built.
                item.Type = grp;

                if (grp.In(CatalogUseCaseMixed_Type.G120, CatalogUseCaseMixed_Type.G150))
                {
                    ValidateOperationParams(item.ProductNumber, item.ExpirationDate, item.SerialNumber, item.Batch, item.UndoOperationId);
                }
                else
                {
                    ValidateOperationParams(item.ProductNumber, item.ExpirationDate, item.SerialNumber, item.Batch);
                }
            }

        }


        /// <summary>
        /// The ClientTrxId in this header identifies the bulk request itself; each item gets its
        /// own ClientTrxId in CreateRequestBody. A null operationId is replaced with a generated
        /// id.
        /// </summary>
        protected RequestHeaderData_Type CreateRequestHeader(string operationId = null)
        {
            var result = new RequestHeaderData_Type
            {
                Auth = new RequestAuthHeaderData_Type { ClientLoginId = clientId, UserId = userId, Password = password },
                Transaction = new RequestTransactionHeaderData_Type { ClientTrxId = operationId ?? GenerateGuid(), Language = LANG },
                UserSoftware = new UserSoftware_Type { name = APP_NAME, supplier = APP_SUPPLIER, version = softVersion }
            };

            return result;
        }


        /// <summary>
        /// Validation runs first because it fills in Type on every item. The body then has one
        /// TrxList entry per BulkData, in list order, built at once by ToArray. Each entry's
        /// ClientTrxId is the item's OperationId, or a generated id when that is null. The caller
        /// never sees a generated id, so it cannot match that item's outcome back to its BulkData.
        /// </summary>
        private RequestMixedBulkData_Type CreateRequestBody(List<BulkData> items)
        {
            ValidateOperationParams(items);

            var body = new RequestMixedBulkData_Type()
            {
                TrxList = items.Select(x => new RequestMixedBulkData_TypeTrxItem
                {
                    Item = new MixedSingle_Type
                    {
                        reqType = x.Type.Value,
                        Product = new RequestProduct_Type
                        {
                            Batch = new BaseBatch_Type
                            {
                                Id = x.Batch,
                                ExpDate = x.ExpirationDate
                            },
                            ProductCode = new ProductIdentifier_Type
                            {
                                scheme = x.IsGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NDC,
                                Value = x.ProductNumber
                            }
                        },
                        Pack = new RequestPack_Type
                        {
                            sn = x.SerialNumber
                        },
                        Transaction = new RequestTransactionHeaderData_Type
                        {
                            Language = LANG,
                            ClientTrxId = x.OperationId ?? GenerateGuid()
                        }
                    }
                }).ToArray()
            };

            return body;
        }

        #endregion


        #region MIXED BULK SERVICE 

        /// <summary>
        /// Wysłanie transakcji zbiorczej (G195)
        /// </summary>
        /// <param name="data">Lista operacji</param>
        /// <param name="operationId">Parametr ClientTrxId unikalny</param>
        /// <returns></returns>
        public BasicResult SubmitBulkTransaction(List<BulkData> data, string operationId)
        {
            // Header and body are built before any client exists, so validation errors surface
            // without a service call. The NMVSOperationId in the returned BasicResult is the id
            // that RequestBulkTransactionResult expects.
            var request = new G195Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateRequestBody(data)
            };

            var response = ServiceMethodCaller(client => client.G195SubmitBulkTransaction(request));
            return ReadResponse(response);
        }



        /// <summary>
        /// Pobranie rezultatów wykonania transakcji zbiorczej (G196)
        /// </summary>
        /// <param name="returnResultOperationId">Identyfikator NMVSTrxId zwrócony w transakcji G195</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public MixedBulkResult RequestBulkTransactionResult(string returnResultOperationId, string operationId)
        {
            // Rejected before any request or client is built, since this reference is the whole
            // body of the request.
            if (!returnResultOperationId.HasValue(true))
                throw new HandledException("Pusty identyfikator do sprawdzenia wyników");

            var request = new G196Request
            {
                Header = CreateRequestHeader(operationId),
                Body = new I6_ResultTransactionData_Type() { RefNMVSTrxId = returnResultOperationId }
            };

            var response = ServiceMethodCaller(client => client.G196RequestBulkTransactionResult(request));
            return ReadResponse((O5_ResultMixedBulk_Type)response);
        }
        
        #endregion
    }
    /// <summary>
    /// Result of a bulk result request: the summary fields from BasicResult plus one entry per
    /// returned transaction. ReadResponse always assigns Items a list, even an empty one.
    /// </summary>
    public class MixedBulkResult : BasicResult
    {
        public List<BulkItemResult> Items { get; set; }
    }
    /// <summary>
    /// Fields shared by bulk summaries and per-item outcomes; ErrorCode and ErrorMessage are text
    /// copies of a reply ReturnCode.
    /// </summary>
    public class BasicItemBulkResult
    {
        /// <summary>
        /// Identyfikator transakcji nadany przez NMVS
        /// </summary>
        public string NMVSOperationId { get; set; }
        /// <summary>
        /// Kod błędu zwracany przez system
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Opis błędu zwracany przez system
        /// </summary>
        public string ErrorMessage { get; set; }
    }
    /// <summary>
    /// One returned transaction, filled from the reply rather than from the submitted BulkData.
    /// Fields whose reply section is missing stay null, and IsGTIN stays false.
    /// </summary>
    public class BulkItemResult : BasicItemBulkResult
    {
        /// <summary>
        /// False NDC, True GTIN
        /// </summary>
        public bool IsGTIN { get; set; }
        /// <summary>
        /// GTIN lub NDC
        /// </summary>
        public string ProductNumber { get; set; }
        /// <summary>
        /// Data ważności
        /// </summary>
        public string ExpirationDate { get; set; }
        /// <summary>
        /// Numer seryjny w postaci tekstowej
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Partia produktu
        /// </summary>
        public string Batch { get; set; }
        ///<summary>
        /// Typ operacji, np. G110, G120, G130, G150
        /// </summary>
        public string OperationType { get; set; }
        /// <summary>
        /// Stan opakowania
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Pierwszy z powodów stanu opakowania
        /// </summary>
        public string StateReason { get; set; }
        /// <summary>
        /// Znacznik transakcji transgranicznej (intermarket), ustawiany gdy zwrócony przez system
        /// </summary>
        public bool? IntermarketFlag { get; set; }
        /// <summary>
        /// Kod NHRN produktu
        /// </summary>
        public string NHRN { get; set; }
        /// <summary> Parametr ClientTrxId unikalny </summary>
        public string ClientOperationId { get; set; }
    }
}
