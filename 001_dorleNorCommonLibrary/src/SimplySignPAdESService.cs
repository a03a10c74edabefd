/*
 * Signs a base64 file as a PAdES-BES signature through the WebNotarius SimplySign JSON-RPC
 * service. Sign checks its inputs with the base class validators and gets a bearer token from the
 * base class. GetRequest then builds and serializes a JSON-RPC "sign" call, and SendRPC posts it
 * to this instance's endpoint for the base class's environment and unwraps the result. Before any
 * call, the constructors may rebase the endpoint addresses onto a configured host.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace dorleNor.Common.Library
{
    public class SimplySignPAdESService : SimplySignService
    {
        /// <summary>
        /// Per-instance endpoint table, separate from the base class's table of token addresses, so
        /// Configure rewriting it affects only this instance. PadesSignature is the only key, and
        /// it is the one Sign reads.
        /// </summary>
        private readonly Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>> addresses = new Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>>()
        {
            { SimplySignEnvTypes.Test, new Dictionary<SimplySignAddressTypes, string>() { { SimplySignAddressTypes.PadesSignature, "https://model.simplysign.webnotarius.pl/sfs/1.0/services" } } },
            { SimplySignEnvTypes.Prod, new Dictionary<SimplySignAddressTypes, string>() { { SimplySignAddressTypes.PadesSignature, "https://cloudsign.webnotarius.pl/sfs/1.0/services" } } }
        };

        /// <summary>
        /// Constructor without the data for retrieving a new API Token.
        /// </summary>
        /// <param name="prodConfig">Indicator whether to use production or test environment.</param>
        /// <param name="apiToken">API Token.</param>
        public SimplySignPAdESService(bool prodConfig, string apiToken) : base(prodConfig, apiToken)
        {
            Configure(addresses);
        }
        /// <summary>
        /// Constructor including the data to retrieve a new API Token.
        /// </summary>
        /// <param name="prodConfig">Indicator whether to use production or test environment.</param>
        /// <param name="clientId">Application ID (integration ID) from WebNotarius.</param>
        /// <param name="username">Username.</param>
        /// <param name="token">Plaintext password.</param>
        public SimplySignPAdESService(bool prodConfig, string clientId, string username, string token) : base(prodConfig, clientId, username, token)
        {
            // Same rebasing as the other constructor; without it this instance keeps the built-in
            // hosts even when a host is configured.
            Configure(addresses);
        }
        private string GetRequest(string toSignature, string pem, string cardNo, string pin, string apiToken)
        {
            // Every call gets a fresh GUID as its JSON-RPC id. The settings are fixed: PAdES-BES,
            // SHA-256, not certified, and a visualization area of four zeros.
            var rpcRequest = new JsonRpcRequest
            {
                Id = Guid.NewGuid().ToString(),
                JsonRPC = "2.0",
                Method = "sign",
                Params = new SimplySignJsonRpcParams
                {
                    File = toSignature,
                    Certificate = pem,
                    Credentials = new SimplySignCredentials
                    {
                        Card = cardNo,
                        Pin = pin,
                        Token = apiToken
                    },
                    Settings = new SimplySignPAdESSettings
                    {
                        Template = "pades_bes_not_certified",
                        Profile = "pades-bes",
                        Algorithm = "sha-256",
                        Certification = "notCertified",
                        Visualization = new SimplySignPAdESVisualizationSettings()
                        {
                            Area = new int[4]
                        }
                    }
                }
            };

            // The base helper leaves null properties out of the JSON and indents the output.
            return SerializeJson(rpcRequest);
        }
        /// <summary>
        /// Sends a JSON-RPC request to WebNotarius eSignature API.
        /// </summary>
        /// <param name="token">API Token.</param>
        /// <param name="uri">Server address.</param>
        /// <param name="rpcRequest">JSON-RPC request.</param>
        /// <returns></returns>
        public string SendRPC(string token, string uri, string rpcRequest)
        {
            // Redirects are not followed, so a 3xx answer reaches the status check as a
            // non-success code and ends in the HTTP error below.
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false
            };
            using (var httpClient = new HttpClient(handler))
            {
                // This setting is process-wide and applies to every later ServicePointManager
                // connection in the application, not just this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                var content = new StringContent(rpcRequest);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                logger.WriteInfo("Wysyłanie danych pod adres: " + uri);
                // Blocks on .Result until the response arrives; the response is disposed when the
                // block ends.
                using (var response = httpClient.PostAsync(new Uri(uri), content).Result)
                {
                    logger.WriteInfo(string.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
                    if (response.IsSuccessStatusCode)
                    {
                        string result = response.Content.ReadAsStringAsync().Result;
                        // A body that Utils.HasValue rejects skips parsing and ends in the
                        // empty-response exception in the else branch.
                        if (Utils.HasValue(result, true))
                        {
                            logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + result);
                            JsonRpcResponse resObj = null;
                            try
                            {
                                resObj = JsonConvert.DeserializeObject<JsonRpcResponse>(result);
                            }
                            catch (Exception e)
                            {
                                throw new HandledException(string.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}', serwer zwrócił odpowiedź, która nie może być przetworzona z powodu błędu: '{1}'.", uri, e));
                            }
                            // A parsed object that has neither a Result nor an Error counts as an
                            // empty response. This check runs before the Error check, so an Error
                            // is still reported when Result is null.
                            if (resObj == null || ((resObj.Result == null) && !Utils.HasValue(resObj.Error, true)))
                            {
                                throw new HandledException(string.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}', serwer pustą odpowiedź (po przetworzeniu).", uri));
                            }
                            if (Utils.HasValue(resObj.Error, true))
                            {
                                throw new HandledException(string.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}', serwer zwrócił błąd: '{1}'.", uri, resObj.Error));
                            }
                            // This line is reached only after a success status, a non-empty body
                            // that parsed, and no Error.
                            return (string)resObj.Result;
                        }
                        else
                        {
                            throw new HandledException(string.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}', serwer pustą odpowiedź.", uri));
                        }
                    }
                    else
                    {
                        throw new HandledException(string.Format("Wystąpił błąd podczas pobierania rezultatu operacji z adresu '{0}': serwer zwrócił kod HTTP {1} ({2}).", uri, response.StatusCode, response.ReasonPhrase));
                    }
                }
            }
        }
        /// <summary>
        /// Assembles a JSON-RPC request message based on the parameters and sends it to WebNotarius eSignature.
        /// </summary>
        /// <param name="toSign">Base64-encoded content of the file to be signed.</param>
        /// <param name="pem">Base64-encoded content of the certificate file in .pem format.</param>
        /// <param name="cardNo">Card number.</param>
        /// <param name="cardPin">Card PIN.</param>
        /// <returns></returns>
        public string Sign(string toSign, string pem, string cardNo, string cardPin)
        {
            // The certificate is checked before the file. The card number is checked before the
            // PIN, and the PIN must have 6 to 64 characters.
            ValidateOrSetSignParams(pem, toSign);
            ValidateCredentialsParams(cardNo, cardPin);

            // If a token was given or set earlier, this returns it without a request. Otherwise it
            // calls the token endpoint with the password grant and does not store the result, so
            // each Sign fetches a new token.
            var apiToken = GetApiToken();

            var rpcRequest = GetRequest(toSign, pem, cardNo, cardPin, apiToken);
            // envType is set by the base constructor, so prodConfig chooses which entry of this
            // class's table is used.
            return SendRPC(apiToken, addresses[envType][SimplySignAddressTypes.PadesSignature], rpcRequest);
        }

    }
}
