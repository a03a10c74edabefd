/*
 * Shared base for the ELDATIA SOAP clients. A subclass passes its mode, certificate, login data
 * and address to the protected constructor. It then builds a WCF client from GetBinding and
 * GetEndpointAddress, attaches the certificate with ConfigureServiceClient, checks pack data with
 * ValidateOperationParams and runs each call through GetResult. GetResult turns SOAP faults,
 * communication errors and timeouts into HandledException. In the two logging modes it also writes
 * every successful response to the log as JSON. ParseEnvConfig turns an integer setting into one
 * of the four modes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;

namespace dorleNor.Common.Library.ELDATIA
{
    /// <summary>
    /// Wspólna część klientów usług ELDATIA (SinglePack, MixedBulk): dane dostępu, certyfikat klienta,
    /// wiązanie SOAP przez HTTPS z certyfikatem klienta, adres usługi i kontrola danych opakowania.
    /// </summary>
    public abstract class ELDATIAService
    {
        /// <summary>
        /// These are compile-time constants, so their values are copied into any code that reads
        /// them, and changing one requires rebuilding the readers.
        /// </summary>
        protected const string LANG = "pol";
        protected const string APP_NAME = "dorleNor.Common.Library";
        protected const string APP_SUPPLIER = "dorleNor";

        /// <summary>
        /// The logger is created once, when this type is first used, from Config.Instance, which
        /// reads the XML file next to the library only on first access. The same logger serves
        /// every instance and every subclass.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// These fields are readonly and set only in the constructor, so one instance stays tied to
        /// a single mode, certificate, set of login data and address.
        /// </summary>
        protected readonly EnvConfigModes envConfigMode;
        protected readonly X509Certificate2 cert;
        protected readonly string clientId;
        protected readonly string userId;
        protected readonly string password;
        protected readonly string softVersion;
        protected readonly string url;

        /// <summary>
        /// Values are stored as given, with no checks. An empty url is rejected only later, when
        /// GetEndpointAddress runs.
        /// </summary>
        protected ELDATIAService(EnvConfigModes envConfigMode, X509Certificate2 cert, string clientId, string userId, string password, string softVersion, string url)
        {
            this.envConfigMode = envConfigMode;
            this.cert = cert;
            this.clientId = clientId;
            this.userId = userId;
            this.password = password;
            this.softVersion = softVersion;
            this.url = url;
        }

        /// <summary>
        /// 0 - środowisko testowe, 1 - produkcyjne; 2 i 3 - to samo z zapisem komunikatów do logu.
        /// </summary>
        protected static EnvConfigModes ParseEnvConfig(int envConfigMode)
        {
            // For example, 2 gives TestLog, which makes GetResult log every response. Any value
            // outside 0..3, such as 4 or -1, throws HandledException containing that number.
            switch (envConfigMode)
            {
                case 0:
                    return EnvConfigModes.Test;
                case 1:
                    return EnvConfigModes.Prod;
                case 2:
                    return EnvConfigModes.TestLog;
                case 3:
                    return EnvConfigModes.ProdLog;
                default:
                    throw new HandledException($"Nieprawidłowy tryb środowiska: {envConfigMode}.");
            }
        }

        /// <summary>
        /// SOAP 1.1 przez HTTPS; klient uwierzytelnia się certyfikatem.
        /// </summary>
        protected Binding GetBinding()
        {
            // Transport security means HTTPS, so an http address is refused by the binding. The
            // received-message limit is 10 * 1024 * 1024 = 10,485,760 bytes, and larger responses
            // are rejected.
            var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport) { MaxReceivedMessageSize = 10 * 1024 * 1024 };
            // With the Certificate credential type, the TLS handshake presents the certificate
            // that ConfigureServiceClient sets. Without it, the client certificate would not be
            // sent.
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            return binding;
        }

        /// <summary>
        /// Adres usługi podany przez wywołującego (dla usług pojedynczych opakowań albo partii).
        /// </summary>
        protected EndpointAddress GetEndpointAddress(UrlTypes urlType)
        {
            // urlType appears only in the error text. Every call returns the same address, the one
            // given to the constructor.
            if (!url.HasValue(true))
            {
                throw new HandledException($"Nie podano adresu usługi ELDATIA ({urlType}).");
            }

            return new EndpointAddress(url);
        }

        /// <summary>
        /// WCF client credentials become read-only once the client is opened, so this must run
        /// before the first service call.
        /// </summary>
        protected void ConfigureServiceClient<T>(ClientBase<T> client) where T : class
        {
            client.ClientCredentials.ClientCertificate.Certificate = cert;
        }

        /// <summary>
        /// Wywołanie usługi; błędy SOAP i komunikacji stają się HandledException z ich opisem.
        /// </summary>
        protected T GetResult<T>(Func<T> serviceCall)
        {
            try
            {
                // The call runs inside the try block so that its exceptions are mapped by the
                // catch clauses below.
                T result = serviceCall();
                // Logging happens only in TestLog and ProdLog, and only after the call succeeds. A
                // failed call leaves no entry here.
                if (envConfigMode == EnvConfigModes.TestLog || envConfigMode == EnvConfigModes.ProdLog)
                {
                    // The whole response object is serialized to JSON, so a large bulk result
                    // produces a correspondingly long log entry.
                    logger.WriteInfo("Odpowiedź usługi ELDATIA: " + Newtonsoft.Json.JsonConvert.SerializeObject(result));
                }

                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the next one. Otherwise the SOAP fault text would be reported as a
                // communication error.
                throw new HandledException($"Usługa ELDATIA zwróciła błąd: {ex.Message}");
            }
            catch (CommunicationException ex)
            {
                // The inner exception's message is preferred, because it usually names the
                // underlying transport error. If there is no inner exception, the message of this
                // exception is used.
                throw new HandledException($"Wystąpił błąd komunikacji z usługą ELDATIA: {(ex.InnerException ?? ex).Message}");
            }
            catch (TimeoutException ex)
            {
                // TimeoutException is outside the CommunicationException hierarchy, so it needs
                // its own clause. Any other exception type propagates unchanged.
                throw new HandledException($"Przekroczono czas oczekiwania na odpowiedź usługi ELDATIA: {ex.Message}");
            }
        }

        protected static string GenerateGuid()
        {
            // Returns a new random GUID in the default format: 36 characters, hexadecimal groups
            // of 8-4-4-4-12 separated by hyphens.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Dane opakowania: kod produktu, data ważności (RRMMDD), numer seryjny i partia są wymagane.
        /// </summary>
        protected void ValidateOperationParams(string productNumber, string expirationDate, string serialNumber, string batch)
        {
            // Fields are checked in this order, and the first failure throws, so a caller sees
            // only one error per call.
            if (!productNumber.HasValue(true))
                throw new HandledException("Pusty kod produktu.");
            // For example, "251231" passes, while "25123" and "2025-12-31" fail. Only the
            // six-digit shape is checked, not whether the month or day exists.
            if (!expirationDate.HasValue(true) || !Regex.IsMatch(expirationDate, @"^\d{6}$"))
                throw new HandledException($"Nieprawidłowa data ważności '{expirationDate}' (oczekiwany format RRMMDD).");
            if (!serialNumber.HasValue(true))
                throw new HandledException("Pusty numer seryjny.");
            if (!batch.HasValue(true))
                throw new HandledException("Pusty numer partii.");
        }

        /// <summary>
        /// Jak wyżej, a do tego identyfikator wycofywanej operacji.
        /// </summary>
        protected void ValidateOperationParams(string productNumber, string expirationDate, string serialNumber, string batch, string undoOperationId)
        {
            // The base checks run first, so an invalid product code is reported before a missing
            // undo identifier.
            ValidateOperationParams(productNumber, expirationDate, serialNumber, batch);
            if (!undoOperationId.HasValue(true))
                throw new HandledException("Pusty identyfikator wycofywanej operacji.");
        }
    }
}
