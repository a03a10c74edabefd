/*
 * Talks to a cloud qualified-signature service over HTTPS to list a user's certificates, sign XML
 * with XAdES-BES enveloped signatures, and read identity data from the signing certificate. The
 * server runs each operation as a task. A POST or PUT returns a task descriptor, CheckTask polls
 * its link until a 303 answer gives the result location, and GetResultTask downloads that result.
 * GetAllUserCerts, Sign and SignExternal chain these helpers, pick the endpoint from the addresses
 * table by the inherited envType, and request one bearer token per call from GetApiToken.
 * GetUserDataFromSign signs a document to recover the signer's certificate, then passes its raw
 * bytes to the static GetUserData, which parses the subject string with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Adds no state of its own beyond the endpoint table; token handling, logging, JSON
    /// serialization and parameter checks are used through inherited members.
    /// </summary>
    public class SimplySignXAdESService : SimplySignService
    {
        /// <summary>
        /// Endpoint table keyed first by environment, then by operation; both environments list the
        /// same four operations on different hosts. Lookups use the inherited envType, so an
        /// environment absent here throws KeyNotFoundException on first use.
        /// </summary>
        private readonly Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>> addresses = new Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>>
        {
            {
                SimplySignEnvTypes.Test,
                new Dictionary<SimplySignAddressTypes, string>
                {
                    { SimplySignAddressTypes.XadesFormat, "https://model.simplysign.webnotarius.pl/sfsx/1.0/signature/format" },
                    { SimplySignAddressTypes.XadesSignatureValue, "https://model.simplysign.webnotarius.pl/sfsx/1.0/signature/format/signaturevalue" },
                    { SimplySignAddressTypes.XadesSignature, "https://model.simplysign.webnotarius.pl/sfsx/1.0/signature" },
                    { SimplySignAddressTypes.SCSCreateTask, "https://model.simplysign.webnotarius.pl/card/v1/certificates/tasks" }
                }
            },
            {
                SimplySignEnvTypes.Prod,
                new Dictionary<SimplySignAddressTypes, string>
                {
                    { SimplySignAddressTypes.XadesFormat, "https://cloudsign.webnotarius.pl/sfsx/1.0/signature/format" },
                    { SimplySignAddressTypes.XadesSignatureValue, "https://cloudsign.webnotarius.pl/sfsx/1.0/signature/format/signaturevalue" },
                    { SimplySignAddressTypes.XadesSignature, "https://cloudsign.webnotarius.pl/sfsx/1.0/signature" },
                    { SimplySignAddressTypes.SCSCreateTask, "https://cloudsign.webnotarius.pl/card/v1/certificates/tasks" }
                }
            }
        };

        /// <summary>
        /// Forwards the environment flag and a ready API token to the base constructor unchanged.
        /// </summary>
        public SimplySignXAdESService(bool prodConfig, string apiToken) : base(prodConfig, apiToken)
        {
            Configure(addresses);
        }

        /// <summary>
        /// Overload for credentials given as client id, username and token; it also only forwards
        /// its arguments.
        /// </summary>
        public SimplySignXAdESService(bool prodConfig, string clientId, string username, string token) : base(prodConfig, clientId, username, token)
        {
            Configure(addresses);
        }

        /// <summary>
        /// Builds the certificate list from the certificates task result, whose text holds both a
        /// JSON array of card details and PEM certificate blocks. A certificate is kept only when
        /// its thumbprint matches a listed fingerprint, so that the card number can be attached.
        /// The result is ordered with the newest NotBefore first.
        /// </summary>
        private List<UserCerts> PerapreCertList(string content, bool onlyActive = true)
        {
            List<UserCerts> certList = new List<UserCerts>();
            var names = new List<SimplySignListDetails>();

            // Without RegexOptions.Singleline the dot stops at line breaks, so the array must sit
            // on one line; the greedy match runs from the first "[{" to the last "}]" on that
            // line. When nothing matches, names stays empty and every certificate below is
            // dropped.
            Match m = Regex.Match(content, @"\[\{.+\}\]");
            if (m.Success)
            {
                names = JsonConvert.DeserializeObject<List<SimplySignListDetails>>(m.Value);
                // Entries with no fingerprint can never match, and their null Fingerprint would
                // make the ToLower call below throw, so they are removed first.
                names.RemoveAll(x => string.IsNullOrEmpty(x.Fingerprint));
            }

            // Group 1 is the Base64 body between the markers, and [^-]+ means the body may not
            // contain a dash. Convert.FromBase64String skips the line breaks inside it, and
            // malformed Base64 throws FormatException out of this method.
            foreach (Match match in Regex.Matches(content, @"-----BEGIN CERTIFICATE-----([^-]+)-----END CERTIFICATE-----"))
            {
                if (match.Success && match.Groups.Count > 1)
                {
                    X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(match.Groups[1].Value));
                    // Both sides are lowered so the hex comparison ignores case: a fingerprint
                    // "ab12…" matches a thumbprint "AB12…". A certificate with no matching entry
                    // is skipped.
                    SimplySignListDetails certDetails = names.FirstOrDefault(x => x.Fingerprint.ToLower() == (cert.Thumbprint ?? string.Empty).ToLower());
                    if (certDetails != null)
                    {
                        DateTime now = DateTime.UtcNow;
                        // With onlyActive false every matched certificate is kept; otherwise only
                        // those whose NotBefore to NotAfter window contains DateTime.UtcNow at
                        // this moment.
                        if(!onlyActive || (cert.NotBefore <= now && cert.NotAfter >= now))
                        {
                            // Group 0 keeps the whole block including the BEGIN and END markers,
                            // which is the PEM text form that Sign and SignExternal take as their
                            // pem argument.
                            certList.Add(new UserCerts()
                            {
                                PEM = match.Groups[0].Value,
                                NotAfter = cert.NotAfter,
                                NotBefore = cert.NotBefore,
                                Subject = cert.Subject,
                                Issuer = cert.Issuer,
                                SerialNumber = cert.GetSerialNumberString(),
                                Thumbprint = cert.Thumbprint,
                                CardNo = certDetails.CardNo
                            });
                        }
                    }
                }
            }

            return certList.OrderByDescending(x => x.NotBefore).ToList();
        }

        /// <summary>
        /// Produces the JSON parameters for an enveloped XAdES-BES signature using RSA with SHA-256
        /// and a SHA-256 digest, with the enveloped part selected by XPath. SignExternal calls it
        /// with no arguments, so its parameters carry no credentials block.
        /// </summary>
        private string GetDefaultConfig(string cardNo = null, string pin = null)
        {
            var config = new SimplySignConfigFile()
            {
                Settings = new SimplySignXAdESSettings()
                {
                    Template = "xades-bes-enveloped",
                    Profile = "xades-bes",
                    TransformType = "enveloped",
                    SignatureMethod = "rsa_sha256",
                    DigestMethod = "sha256",
                    EnvelopedTransform = "XPATH"
                }
            };

            // Credentials are added only when both values are non-empty. The PIN is sent as the
            // upper-case hex of its bytes in the system default code page: "1234" gives bytes 31
            // 32 33 34, BitConverter writes "31-32-33-34", and removing the dashes yields
            // "31323334".
            if (!string.IsNullOrEmpty(cardNo) && !string.IsNullOrEmpty(pin))
                config.Credentials = new SimplySignCredentials()
                {
                    Card = cardNo,
                    Pin = BitConverter.ToString(Encoding.Default.GetBytes(pin)).Replace("-", "")
                };

            return SerializeJson(config);
        }

        /// <summary>
        /// Polls a task link and returns the Link from a 303 answer whose State is done. Only a 200
        /// answer with State pending loops. Every other status or state throws HandledException,
        /// and a 400 answer's Message code is turned into a readable message for card, PIN and
        /// certificate errors.
        /// </summary>
        private string CheckTask(string token, string uri)
        {
            // The test i-- > 0 runs after each pass and is true for 5, 4, 3, 2 and 1, so at most
            // six requests are made before the exception at the end.
            var i = 5;
            do
            {
                // Redirects are turned off so that the 303 signalling completion reaches the code
                // below instead of being followed. A new client is built on every pass and
                // disposed by its using block.
                var handler = new HttpClientHandler { AllowAutoRedirect = false };
                using (var httpClient = new HttpClient(handler))
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this restricts
                    // every later connection in the application to TLS 1.2, not only this
                    // client's.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                    logger.WriteInfo("Sprawdzanie wyniku zadania pod adresem: " + uri);
                    using (HttpResponseMessage response = httpClient.GetAsync(new Uri(uri)).Result)
                    {
                        logger.WriteInfo($"Odebranie odpowiedzi z kodem HTTP: {(int)response.StatusCode}");
                        var json = response.Content.ReadAsStringAsync().Result;
                        logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + json);
                        // The body is parsed before the status is checked because the 200, 400 and
                        // 303 branches all read fields of the same AtomResponse.
                        var atom = JsonConvert.DeserializeObject<AtomResponse>(json);
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            if (atom.State == "pending")
                            {
                                // Waits the interval the server asked for; continue jumps to the
                                // loop condition, so each pending answer uses up one attempt.
                                Thread.Sleep(atom.PingAfter);
                                continue;
                            }
                            else if (atom.State == "failed")
                                throw new HandledException($"Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd '{atom.Detail}' ('{atom.Message}').");
                            else
                                throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił nieobsługiwany stan (kod HTTP 200).");
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            if (!string.IsNullOrEmpty(atom.Message))
                            {
                                // Known service error codes become specific messages; any other
                                // code falls to the default, which quotes both Detail and Message.
                                switch (atom.Message)
                                {
                                    case "key.not.found":
                                        throw new HandledException("Nie znaleziono klucza publicznego na karcie.");
                                    case "certificate.not.found":
                                        throw new HandledException("Nie znaleziono certyfikatu.");
                                    case "certificate.not.valid":
                                        throw new HandledException("Nieważny certyfikat.");
                                    case "certificate.not.yet.valid":
                                        throw new HandledException("Certyfikat nie jest jeszcze ważny.");
                                    case "incorrect.certificate":
                                        throw new HandledException("Niepoprawny certyfikat.");
                                    case "card.not.found":
                                        throw new HandledException("Nie znaleziono karty.");
                                    case "card.expired":
                                        throw new HandledException("Karta wygasła.");
                                    case "incorrect.pin":
                                        throw new HandledException("Nieprawidłowy PIN.");
                                    case "empty.pin":
                                        throw new HandledException("Przekazano pusty PIN.");
                                    case "pin.locked":
                                        throw new HandledException("PIN został zablokowany.");
                                    default:
                                        throw new HandledException($"Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd '{atom.Detail}' ('{atom.Message}').");
                                }
                            }
                            else
                                throw new HandledException($"Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd HTTP: {(int)response.StatusCode} ('{atom.Detail}').");
                        }
                        else if (response.StatusCode == HttpStatusCode.SeeOther)
                        {
                            // A 303 counts as success only with State done; its Link is the
                            // address that GetResultTask then downloads.
                            if (atom.State == "done")
                                return atom.Link;
                            else
                                throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił nieobsługiwany stan (kod HTTP 303).");
                        }
                        else
                            throw new HandledException($"Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
                    }
                }
            }
            while (i-- > 0);

            // Reached only after six pending answers in a row.
            throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: przekroczono liczbę prób odpytywania.");
        }

        /// <summary>
        /// Starts a server task with a JSON POST and waits for it, returning the result location
        /// found by CheckTask. GetAllUserCerts calls it with the default empty body. A success
        /// status whose body is empty or parses to null throws HandledException, and so does any
        /// non-success status.
        /// </summary>
        private string PostData(string token, string uri, string data = "")
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false };
            using (var httpClient = new HttpClient(handler))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                // The body is sent as given with content type application/json, so an empty string
                // still produces a POST, just with no content.
                var httpContent = new StringContent(data);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                logger.WriteInfo("Wysyłanie danych pod adres: " + uri);
                using (HttpResponseMessage response = httpClient.PostAsync(new Uri(uri), httpContent).Result)
                {
                    logger.WriteInfo($"Odebranie odpowiedzi z kodem HTTP: {(int)response.StatusCode}");
                    if(response.IsSuccessStatusCode)
                    {
                        var json = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(json))
                        {
                            logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + json);
                            AtomResponse atom = JsonConvert.DeserializeObject<AtomResponse>(json);
                            if (atom != null)
                            {
                                // An initial wait happens only for a pending task with a positive
                                // PingAfter; otherwise polling starts at once and CheckTask does
                                // its own waiting.
                                if (atom.State == "pending" && atom.PingAfter > 0)
                                    Thread.Sleep(TimeSpan.FromMilliseconds(atom.PingAfter));
                                return CheckTask(token, atom.Link);
                            }
                        }
                        throw new HandledException($"Wystąpił błąd podczas pobierania wyniku operacji z adresu '{uri}', serwer pustą odpowiedź.");
                    }
                    else
                        throw new HandledException($"Wystąpił błąd podczas pobierania rezultatu operacji z adresu '{uri}': serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
                }
            }
        }

        /// <summary>
        /// Downloads a finished task's result and returns the body as text without parsing it. With
        /// acceptMultiPartForm true, multipart/form-data is listed in Accept before JSON;
        /// GetAllUserCerts uses this to receive the combined card list and PEM certificates that
        /// PerapreCertList splits. An empty body or a non-success status throws HandledException.
        /// </summary>
        private string GetResultTask(string token, string uri, bool acceptMultiPartForm = false)
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false };
            using (var httpClient = new HttpClient(handler))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                if (acceptMultiPartForm)
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                logger.WriteInfo("Pobieranie wyniku zadania z adresu: " + uri);
                using (HttpResponseMessage response = httpClient.GetAsync(new Uri(uri)).Result)
                {
                    logger.WriteInfo($"Odebranie odpowiedzi z kodem HTTP: {(int)response.StatusCode}");
                    if(response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(content))
                            return content;
                        else
                            throw new HandledException($"Wystąpił błąd podczas pobierania wyniku operacji z adresu '{uri}': serwer zwrócił pustą odpowiedź.");
                    }
                    else
                        throw new HandledException($"Wystąpił błąd podczas pobierania rezultatu operacji z adresu '{uri}': serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
                }
            }
        }

        /// <summary>
        /// Sends a signing request as multipart/form-data with three parts: the certificate as
        /// cert.pem, the XML as files, and the JSON parameters as params. A failed state in the
        /// reply throws at once. Otherwise the method waits, polls with CheckTask and returns the
        /// downloaded body, which Sign callers load as XML and SignExternal parses as JSON.
        /// </summary>
        private string PostSignData(string uri, string token, string pem, string toSign, string config)
        {
            var pemContent = new StringContent(pem);
            // The part names certificate, files and params label the three inputs; the file names
            // are fixed and do not depend on the data.
            pemContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "certificate", FileName = "cert.pem" };
            pemContent.Headers.ContentType = new MediaTypeHeaderValue("text/plain") { CharSet = "US-ASCII" };
            pemContent.Headers.Add("Content-Transfer-Encoding", "8bit");

            var toSignContent = new StringContent(toSign);
            toSignContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "files", FileName = "test.xml" };
            toSignContent.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
            toSignContent.Headers.Add("Content-Transfer-Encoding", "binary");

            var configContent = new StringContent(config);
            configContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "params", FileName = "xades-bes-enveloped.json" };
            configContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            configContent.Headers.Add("Content-Transfer-Encoding", "binary");

            // Cookies are disabled and redirects are not followed, so the response handled below
            // is the direct answer to this POST.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using (var httpClient = new HttpClient(handler))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The boundary is a fresh GUID in N format, 32 hex digits with no dashes, making a
                // clash with the PEM or XML content unlikely.
                using (var formData = new MultipartFormDataContent(string.Format("{0:N}", Guid.NewGuid())))
                {
                    formData.Add(pemContent);
                    formData.Add(toSignContent);
                    formData.Add(configContent);
                    logger.WriteInfo("Wysyłanie dokumentu do podpisu pod adres: " + uri);
                    using (HttpResponseMessage response = httpClient.PostAsync(new Uri(uri), formData).Result)
                    {
                        logger.WriteInfo($"Odebranie odpowiedzi z kodem HTTP: {(int)response.StatusCode}");
                        if (response.IsSuccessStatusCode)
                        {
                            AtomResponse atom = null;
                            // Reading or parsing errors are wrapped in HandledException with the
                            // original as inner exception; a body of JSON null leaves atom null
                            // and leads to the message below.
                            try
                            {
                                var json = response.Content.ReadAsStringAsync().Result;
                                logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + json);
                                atom = JsonConvert.DeserializeObject<AtomResponse>(json);
                            }
                            catch (Exception ex)
                            {
                                throw new HandledException("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsłużony komunikat", ex);
                            }

                            if (atom != null)
                            {
                                if(atom.State == "failed")
                                    throw new HandledException($"Wystąpił błąd operacji dostarczania pliku do podpisu: '{atom.Detail}' ({atom.Message}).");
                                // Any pending answer waits PingAfter milliseconds before polling;
                                // a value of zero makes Thread.Sleep return at once.
                                if (atom.State == "pending")
                                    Thread.Sleep(TimeSpan.FromMilliseconds(atom.PingAfter));

                                var url = CheckTask(token, atom.Link);
                                return GetResultTask(token, url);
                            }
                            else
                                throw new HandledException("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsłużony komunikat.");
                        }
                        else
                            throw new HandledException($"Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
                    }
                }
            }
        }

        /// <summary>
        /// Sends the JSON produced by the format step to the signature value endpoint with PUT,
        /// then polls and downloads the result like the other operations. The response body is read
        /// whatever the status code is. A body that is empty, or that parses to null, throws
        /// HandledException.
        /// </summary>
        private string SignatureValue(string token, string json)
        {
            var uri = addresses[envType][SimplySignAddressTypes.XadesSignatureValue];
            // This client uses the default handler, so unlike the other helpers it follows
            // redirects automatically.
            using (var httpClient = new HttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    logger.WriteInfo("Przesyłanie wartości podpisu pod adres: " + uri);
                    using (HttpResponseMessage response = httpClient.PutAsync(new Uri(uri), content).Result)
                    {
                        logger.WriteInfo($"Odebranie odpowiedzi z kodem HTTP: {(int)response.StatusCode}");
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new HandledException($"Wystąpił błąd podczas przesyłania wartości podpisu: serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
                        }
                        var jsonResponse = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(jsonResponse))
                        {
                            logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + jsonResponse);
                            AtomResponse atom = JsonConvert.DeserializeObject<AtomResponse>(jsonResponse);
                            if (atom != null)
                            {
                                if (atom.State == "pending" && atom.PingAfter > 0)
                                    Thread.Sleep(TimeSpan.FromMilliseconds(atom.PingAfter));
                                var url = CheckTask(token, atom.Link);
                                return GetResultTask(token, url);
                            }
                        }
                        throw new HandledException("Wystąpił błąd podczas pobierania wyniku operacji: serwer zwrócił pustą odpowiedź.");
                    }
                }
            }
        }

        /// <summary>
        /// Lists certificates in three steps: create a task with an empty POST, wait for its result
        /// location, then fetch the result with multipart allowed. onlyActive is passed on to the
        /// validity filter in PerapreCertList.
        /// </summary>
        public List<UserCerts> GetAllUserCerts(bool onlyActive = true)
        {
            var token = GetApiToken();
            var url = PostData(token, addresses[envType][SimplySignAddressTypes.SCSCreateTask]);
            var result = GetResultTask(token, url, true);
            return PerapreCertList(result, onlyActive);
        }

        /// <summary>
        /// Signs toSign with the card's key by putting the card number and PIN into the parameters
        /// JSON. A caller-supplied config is sent unchanged and must carry its own credentials,
        /// because cardNo and cardPin enter only the default built by GetDefaultConfig when config
        /// is null or empty.
        /// </summary>
        public string Sign(string pem, string toSign, string cardNo, string cardPin, string config = null)
        {
            // Parameter checks come before the token request and before any network call.
            ValidateOrSetSignParams(pem, toSign);
            ValidateCredentialsParams(cardNo, cardPin);

            if (string.IsNullOrEmpty(config))
                config = GetDefaultConfig(cardNo, cardPin);

            var token = GetApiToken();
            return PostSignData(addresses[envType][SimplySignAddressTypes.XadesSignature], token, pem, toSign, config);
        }

        /// <summary>
        /// Two-phase signing without card credentials: the format endpoint returns JSON, that JSON
        /// is checked and handed to SignatureValue, and the result downloaded by SignatureValue is
        /// returned.
        /// </summary>
        public string SignExternal(string pem, string toSign, string config = null)
        {
            ValidateOrSetSignParams(pem, toSign);

            if (string.IsNullOrEmpty(config))
                config = GetDefaultConfig();

            var token = GetApiToken();
            var json = PostSignData(addresses[envType][SimplySignAddressTypes.XadesFormat], token, pem, toSign, config);

            // The format result arrives wrapped as a JSON array; all leading '[' and trailing ']'
            // characters are stripped, so [{"k":"v"}] becomes {"k":"v"}.
            json = json.TrimStart('[').TrimEnd(']');
            // The check only needs a flat object with one string key and one string value
            // somewhere in the text, such as {"k":"v"}; on success the whole trimmed text is
            // forwarded, not just the match.
            var match = Regex.Match(json, @"\{""[^""]+"":""[^""]+""\}");
            if(match.Success)
                return SignatureValue(token, json);
            else
                throw new HandledException($"Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsługiwany komunikat: '{json}'.");
        }

        /// <summary>
        /// Signs the document with the card only to obtain the signer's certificate from the
        /// result, then fills the out values from it. It returns false only when withVerifySign is
        /// set and verification fails, with errorDesc telling why; other problems surface as
        /// exceptions. All out values are reset first so each is assigned on every return path.
        /// </summary>
        public bool GetUserDataFromSign(string toSign, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            serialNumber = null;
            serialNumberSubject = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            validFrom = null;
            validTo = null;
            errorDesc = null;

            var result = Sign(pem, toSign, cardNo, cardPin, config);
            // PreserveWhitespace keeps the signed text exactly as received, so the digests checked
            // during verification are computed over the same content the service signed.
            XmlDocument xmlSign = new XmlDocument() { PreserveWhitespace = true };
            xmlSign.LoadXml(result);

            // The certificate callback is passed as null, cast to the Func overload; verification
            // is skipped entirely when withVerifySign is false.
            if (withVerifySign && !Xades.ValidationSign(xmlSign, out errorDesc, true, null))
                return false;

            X509Certificate2 certFile = null;
            try
            {
                certFile = Xades.GetCertFromSignature(xmlSign);
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is carried into the new one.
                throw new HandledException($"Wystąpił błąd podczas pobierania certyfikatu z podpisanego dokumentu: {ex.Message}.");
            }

            // The certificate's raw bytes go through the static parser, so the same extraction
            // serves certificates obtained any other way.
            if (certFile != null)
                GetUserData(certFile.GetRawCertData(), out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo);
            else
                throw new HandledException("Brak certyfikatu w podpisanym dokumencie.");

            return true;
        }

        /// <summary>
        /// Extracts the serial numbers, names, PESEL with the birth date and gender derived from
        /// it, and the validity window from a certificate given as bytes. Fields not found in the
        /// subject stay null and gender stays a space. Parsing works on the Subject display string,
        /// so each regex takes the first occurrence of its attribute.
        /// </summary>
        public static bool GetUserData(byte[] certFileRaw, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo)
        {
            serialNumber = null;
            serialNumberSubject = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            validFrom = null;
            validTo = null;

            X509Certificate2 certFile = new X509Certificate2(certFileRaw);
            if (certFile == null)
                return false;

            // NotBefore and NotAfter are reported by X509Certificate2 in local time and formatted
            // here as year-month-day with 24-hour time.
            validFrom = certFile.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
            validTo = certFile.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
            // SerialNumber is the certificate's own serial in hex, separate from the subject's
            // SERIALNUMBER attribute read below.
            serialNumber = certFile.SerialNumber;
            try
            {
                // Requires exactly eleven digits after "PESEL:" in the SERIALNUMBER attribute;
                // date of birth and gender are then taken from Utils.ParsePESEL and stay unset
                // when it returns null.
                Match m = Regex.Match(certFile.Subject, @"SERIALNUMBER\s*=\s*PESEL:\s*(\d{11})", RegexOptions.IgnoreCase);
                if (m.Success && m.Groups.Count == 2)
                {
                    PESEL = m.Groups[1].Value;
                    PESELData data = Utils.ParsePESEL(PESEL);
                    if (data != null)
                    {
                        dateOfBirth = data.DateOfBirth.ToString("yyyy-MM-dd");
                        gender = data.Gender;
                    }
                }

                // Takes the whole SERIALNUMBER value up to the next comma, so for a PESEL subject
                // the result keeps the "PESEL:" prefix before the digits.
                Match m2 = Regex.Match(certFile.Subject, @"SERIALNUMBER\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
                if (m2.Success && m2.Groups.Count == 2)
                {
                    serialNumberSubject = m2.Groups[1].Value;
                }

                // Case is ignored, so the first "sn=" anywhere in the subject matches; its value
                // up to the next comma becomes the last name.
                Match m3 = Regex.Match(certFile.Subject, @"SN\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
                if (m3.Success && m3.Groups.Count == 2)
                {
                    lastName = m3.Groups[1].Value;
                }

                Match m4 = Regex.Match(certFile.Subject, @"G\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
                if (m4.Success && m4.Groups.Count == 2)
                {
                    var str = m4.Groups[1].Value;
                    // The given-name value can hold several words; when it contains a space, all
                    // words except the last are kept, so "A B C" gives "A B", while a single word
                    // "A" is kept whole.
                    if (str.Contains(' '))
                    {
                        string[] words = str.Split(' ');
                        firstName = string.Join(" ", words.Take(words.Count() - 1));
                    }
                    else
                        firstName = str;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the parsing above, including one from Utils.ParsePESEL, is
                // rethrown as HandledException carrying only the original message.
                throw new HandledException($"Wystąpił błąd podczas przetwarzania danych z certyfikatu: '{ex.Message}'");
            }

            // Returns true whenever no exception occurred, even when none of the subject
            // attributes was found.
            return true;
        }
    }
}
