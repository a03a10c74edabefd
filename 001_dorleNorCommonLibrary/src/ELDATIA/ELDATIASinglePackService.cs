/*
 * Sends single-pack operations to the register's SinglePack endpoint and turns each reply into a
 * SinglePackResult. Every public operation follows the same path. CreateRequestHeader fills in
 * credentials, a client transaction id and software details. CreateRequestBody or
 * CreateUndoRequestBody validates the pack data and builds the body. ServiceMethodCaller opens a
 * new client and runs the given call, and ReadResponse copies header and body fields out of the
 * reply. The credentials, software version and certificate come from the base class; the
 * constructor sets them once and every call shares them.
 */
using dorleNor.Common.Library.ELDATIA.SinglePackServices;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library.ELDATIA
{
    /// <summary>
    /// Keeps no per-call fields of its own; each public method builds its own request, service
    /// client and result.
    /// </summary>
    public class ELDATIASinglePackService : ELDATIAService
    {
        /// <summary>
        /// Konstruktor klasy SinglePackService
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
        public ELDATIASinglePackService(int envConfigMode, X509Certificate2 cert, string clientId, string userId, string password, string softVersion, string url = null) : base(ParseEnvConfig(envConfigMode), cert, clientId, userId, password, softVersion, url) { }
        


        #region PRIVATE METHODS

        /// <summary>
        /// Wraps one service call in the base class's GetResult, so whatever GetResult does around
        /// the call applies to every operation here. Each call creates a new
        /// SinglePackServicesClient from the base binding and the SinglePack endpoint address.
        /// ConfigureServiceClient sets it up before the caller's delegate receives it, and the
        /// delegate's reply becomes the return value.
        /// </summary>
        private O1_SinglePack_Type ServiceMethodCaller(Func<SinglePackServicesClient, O1_SinglePack_Type> serviceCallFunc)
        {
            return this.GetResult<O1_SinglePack_Type>(() =>
            { 
                var client = new SinglePackServicesClient(GetBinding(), GetEndpointAddress(UrlTypes.SinglePack));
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
        /// Maps a SinglePack reply onto a SinglePackResult. Each header and body section is read
        /// only when it is non-null, so a missing section leaves the matching result fields unset
        /// instead of failing. IsSentSuccess is set before anything is read, so a null reply still
        /// returns a result marked as sent with every other field empty.
        /// </summary>
        private SinglePackResult ReadResponse(O1_SinglePack_Type response)
        {
            try
            {
                var result = new SinglePackResult();
                result.IsSentSuccess = true;

                if (response == null)
                    return result;

               
                if (response.Header != null)
                {
                    // Only the first notification is copied; any later entries in the list are
                    // dropped.
                    if (response.Header.Notification.AnyLazy())
                    {
                        result.NotificationDesc = response.Header.Notification.First().notificationDesc;
                        result.NotificationCode = response.Header.Notification.First().notificationCode.ToString();
                    }

                    if (response.Header.Transaction != null)
                    {
                        // This is the register's own transaction id for the call, which is
                        // separate from the ClientTrxId sent in the header; the reply's
                        // ClientTrxId is not read back.
                        result.NMVSOperationId = response.Header.Transaction.NMVSTrxId;
                    }
                }

                if (response.Body != null)
                {
                    if (response.Body.Pack != null)
                    {
                        // The pack state is stored as text, and of the state reasons only the
                        // first is kept.
                        result.State = response.Body.Pack.state.ToString();
                        if (response.Body.Pack.Reason.AnyLazy())
                            result.StateReason = response.Body.Pack.Reason.First().ToString();
                    }

                    if (response.Body.Product != null)
                    {
                        // The flag is copied only when the reply marks it as specified, so an
                        // absent flag is not copied in as a plain false.
                        if (response.Body.Product.IntermarketFlagSpecified)
                            result.IntermarketFlag = response.Body.Product.IntermarketFlag;

                        result.NHRN = response.Body.Product.NHRN;
                    }
                    
                    // The body ReturnCode carries the register's outcome for the pack operation.
                    // Because IsSentSuccess is true on every result this method returns, a caller
                    // has to check ErrorCode and ErrorMessage to learn whether the operation
                    // itself was accepted.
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
                // Any exception raised while reading is rethrown as a HandledException that
                // carries only the original message; the original exception is not attached to it.
                throw new HandledException($"Wystąpił błąd podczas parsowania odpowiedzi z serwisu ELDATIA: {ex.Message}.");
            }
        }

        #endregion


        #region Common Request Methods
        /// <summary>
        /// Builds the header that every single-pack request shares, from the credentials and
        /// software version held by the base class. Only a null operationId is replaced:
        /// Verify(..., operationId: null) gets a ClientTrxId from GenerateGuid, while passing an
        /// empty string sends that empty string unchanged, because ?? tests for null only.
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
        /// Validation runs first, so input that the base ValidateOperationParams rejects stops the
        /// operation before any client is created. isGTIN picks the product code scheme (true gives
        /// GTIN, false gives NDC), and productNumber is sent as the code value in both cases.
        /// </summary>
        private RequestData_Type CreateRequestBody(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch)
        {
            ValidateOperationParams(productNumber, expirationDate, serialNumber, batch);

            var result = new RequestData_Type
            {
                Pack = new RequestPack_Type
                {
                    sn = serialNumber
                },
                Product = new RequestProduct_Type
                {
                    Batch = new BaseBatch_Type
                    {
                        ExpDate = expirationDate,
                        Id = batch,
                    },
                    ProductCode = new ProductIdentifier_Type
                    {
                        scheme = isGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NDC,
                        Value = productNumber
                    }
                }
            };

            return result;
        }

        /// <summary>
        /// Builds the same pack and product body as CreateRequestBody and adds RefClientTrxId,
        /// which names the earlier operation being reversed. undoOperationId is passed into
        /// validation together with the pack data.
        /// </summary>
        private RequestUndoSingleData_Type CreateUndoRequestBody(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string undoOperationId)
        {
            ValidateOperationParams(productNumber, expirationDate, serialNumber, batch, undoOperationId);

            var result = new RequestUndoSingleData_Type
            {
                Pack = new RequestPack_Type
                {
                    sn = serialNumber
                },
                Product = new RequestProduct_Type
                {
                    Batch = new BaseBatch_Type
                    {
                        ExpDate = expirationDate,
                        Id = batch,
                    },
                    ProductCode = new ProductIdentifier_Type
                    {
                        scheme = isGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NDC,
                        Value = productNumber
                    }
                },
                //bezposrednie odwolanie
                RefClientTrxId = undoOperationId
            };


            return result;
        }
        #endregion




        #region Public Methods

        /// <summary>
        /// Weryfikacja statusu pakietu
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult Verify(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                        string operationId = null)
        {
            // operationId defaults to null here, so a plain Verify call gets a generated
            // ClientTrxId from CreateRequestHeader.
            var request = new G110Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
            };


            // The lambda captures the request built above, so this same object is sent through
            // whichever client ServiceMethodCaller creates.
            var response = ServiceMethodCaller(client => client.G110Verify(request));
            return ReadResponse(response);
        }


        /// <summary>
        /// Wydanie opakowania (G120)
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult Dispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                        string operationId)
        {
            // operationId has no default, but null is still accepted and replaced with a generated
            // id. A generated id is not returned in the result, so a caller that may later call
            // UndoDispense must supply its own operationId and keep it to pass as undoOperationId.
            var request = new G120Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
            };

            var response = ServiceMethodCaller(client => client.G120Dispense(request));
            return ReadResponse(response);
        }



        /// <summary>
        /// Cofnięcie wydania opakowania (G121)
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="undoOperationId">Parametr ClientTrxId podany w poprzedniej transakcji G120</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult UndoDispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                             string undoOperationId, string operationId = null)
        {
            // The body comes from CreateUndoRequestBody, so RefClientTrxId carries
            // undoOperationId, the ClientTrxId of the earlier dispense.
            var request = new G121Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateUndoRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId)
            };

            var response = ServiceMethodCaller(client => client.G121UndoDispense(request));
            return ReadResponse(response);
        }



        /// <summary>
        /// Zniszczenie opakowania (G130)
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult Destroy(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                             string operationId)
        {
            // Follows the same flow as Dispense; only the client call, G130Destroy, differs.
            var request = new G130Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
            };

            var response = ServiceMethodCaller(client => client.G130Destroy(request));
            return ReadResponse(response);
        }



        /// <summary>
        /// Oznaczenie opakowania jako próbki (G150)
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult Simple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                             string operationId)
        {
            // Sends G150Sample. Reversing it takes UndoSimple with this call's ClientTrxId, so the
            // caller needs to pass its own operationId to know that id.
            var request = new G150Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
            };

            var response = ServiceMethodCaller(client => client.G150Sample(request));
            return ReadResponse(response);
        }



        /// <summary>
        /// Cofnięcie oznaczenia opakowania jako próbki (G151)
        /// </summary>
        /// <param name="isGTIN">False - kod NDC, True - kod GTIN</param>
        /// <param name="productNumber">Identyfikator produktu (AI) - kod NDC lub kod GTIN w zależności od isGTIN</param>
        /// <param name="expirationDate">Data ważności pakietu (AI)</param>
        /// <param name="serialNumber">Numer seryjny pakietu w postaci tekstowej (AI)</param>
        /// <param name="batch">Partia pakietu (AI)</param>
        /// <param name="undoOperationId">Parametr ClientTrxId podany w poprzedniej transakcji G150</param>
        /// <param name="operationId">Indetyfikator transakcji, nadawany przez system wywołujący usługę, jeżeli puste to zostanie wygenerowana losowa wartość</param>
        /// <returns></returns>
        public SinglePackResult UndoSimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch,
                                             string undoOperationId, string operationId = null)
        {
            // Mirrors UndoDispense but is sent as G151UndoSample, with undoOperationId set to the
            // ClientTrxId of the earlier Simple call.
            var request = new G151Request
            {
                Header = CreateRequestHeader(operationId),
                Body = CreateUndoRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId)
            };

            var response = ServiceMethodCaller(client => client.G151UndoSample(request));
            return ReadResponse(response);
        }

        #endregion
    }
}
