using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace dorleNor.Common.Library
{
    public static class ZMClient
    {
        static Logger logger = Logger.GetInstance(Config.Instance);

        const string ZM = "ZM";
        const int TIMEOUT = 10000; //10 s 

        /// <summary>
        /// Wysyła żądanie do serwera ZSI.
        /// </summary>
        static ServerResponse SendRequest(string url, string method, string type, string data = null, string requestContentType = null, string responseAccept = null,
                string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null, string bearerToken = null, int timeout = TIMEOUT)
        {
            // The method is upper-cased so that the POST/PUT test works for any casing the caller
            // uses.
            method = method.ToUpper();
            bool isBodyMethod = method == "POST" || method == "PUT";

            // For methods without a body, data is sent as a query string. The caller must pass it
            // already encoded.
            if (Utils.HasValue(data, true) && !isBodyMethod)
                url += "?" + data;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;

            logger.WriteInfo("Wysyłanie żądania " + request.Method + " " + url);

            if (tlsCert != null)
            {
                // This sets global state for the whole process, so it affects every later request
                // in the application, including those sent without a client certificate.
                ServicePointManager.ServerCertificateValidationCallback = (p1, p2, p3, p4) => { return p4 == SslPolicyErrors.None; };
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.ClientCertificates.Add(tlsCert);
                logger.WriteInfo("Dodano certyfikat TLS");
            }
            if (!string.IsNullOrEmpty(requestContentType))
                request.ContentType = requestContentType;
            if (!string.IsNullOrEmpty(responseAccept))
                request.Accept = responseAccept;
            if (!string.IsNullOrEmpty(initContext))
                request.Headers["Kontekst-uuidZdarzeniaInicjujacego"] = initContext;
            if (!string.IsNullOrEmpty(bearerToken))
                request.Headers["Authorization"] = "Bearer " + bearerToken;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            // The bearer token is masked so that it never appears in the log.
            string loggedHeaders = string.Join(Environment.NewLine, request.Headers.AllKeys.Select(k => k + ": " + (k == "Authorization" ? "Bearer ***" : request.Headers[k])));
            logger.WriteInfo($"Nagłówki żądania: {Environment.NewLine}{loggedHeaders}");

            // wysyłanie danych, jeżeli metoda jest POST albo PUT
            if (Utils.HasValue(data, true) && isBodyMethod)
            {
                byte[] postBytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = postBytes.Length;
                logger.WriteInfo("Zawartość żądania: " + Environment.NewLine + data);
                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(postBytes, 0, postBytes.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                ServerResponse result = new ServerResponse();
                result.StatusCode = response.StatusCode;
                result.StatusDescription = response.StatusDescription;
                result.ContentType = response.ContentType;
                logger.WriteInfo(string.Format("Serwer {0} zwrócił kod HTTP: {1} ({2})", type, (int)response.StatusCode, response.StatusDescription));
                logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{response.Headers}");
                // The content type must match an allowed entry exactly, including any charset
                // suffix. A mismatch throws, and the public callers turn that into an error.
                if (allowedResponseContentTypes != null && !allowedResponseContentTypes.Contains(response.ContentType))
                    throw new Exception("Nieprawidłowy typ odpowiedzi '" + response.ContentType + "'");
                using (Stream stream = response.GetResponseStream())
                {
                    result.Content = ToByteArray(stream);
                    logger.WriteInfo("Odpowiedź serwera " + type + ": " + Environment.NewLine + Encoding.UTF8.GetString(result.Content));
                }
                return result;
            }
        }

        /// <summary>
        /// Retries exactly once, only on a secure channel failure, and only if the failure happens
        /// before a response arrives. Non-idempotent methods such as POST are sent again as well.
        /// </summary>
        static ServerResponse SendRequestWithResendIfTlsFailed(string url, string method, string data = null, string requestContentType = null, string responseAccept = null,
            string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null, string bearerToken = null, int timeout = TIMEOUT)
        {
            try
            {
                return SendRequest(url, method, ZM, data, requestContentType, responseAccept, allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
            }
            catch (Exception ex) when (ex is WebException webException && webException.Status == WebExceptionStatus.SecureChannelFailure)
            {
                return SendRequest(url, method, ZM, data, requestContentType, responseAccept, allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
            }
        }

        /// <summary>
        /// Wysyła żądanie do serwera, pobiera kod HTTP odpowiedzi oraz zwrócony komunikat lub plik.
        /// </summary>
        public static ServerResponse Send(string url, string method, string data = null, string requestContentType = null, string responseAccept = null,
            string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null, string bearerToken = null, int timeout = TIMEOUT)
        {
            try
            {
                return SendRequestWithResendIfTlsFailed(url, method, data, requestContentType, responseAccept, allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
            }
            // obsługa błędów gdy odpowiedź nie jest z kodem 200
            catch (Exception ex)
            {
                ServerResponse serverResponse = HandleErrors(ex, ZM);

                return serverResponse;
            }
        }

        /// <summary>
        /// Wysyła żądanie do serwera, pobiera kod HTTP odpowiedzi oraz zwrócony komunikat lub plik.
        /// </summary>
        public static byte[] SendWithErrorHandling(string url, string method, string data = null, string requestContentType = null, string responseAccept = null,
            string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null, string bearerToken = null, int timeout = TIMEOUT, Func<string, string, string> errorHandlingFunc = null)
        {
            ServerResponse response;

            try
            {
                response = SendRequestWithResendIfTlsFailed(url, method, data, requestContentType, responseAccept, allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
            }
            catch (Exception ex)
            {
                var responseToReturn = HandleErrors(ex, ZM, errorHandlingFunc);
                var exceptionToThrow = new Exception(responseToReturn.Error);

                throw exceptionToThrow;
            }

            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content;
            }

            throw new Exception(string.Format("Wystąpił błąd z kodem HTTP: {0} ({1})", response.StatusCode, response.StatusDescription));
        }

        /// <summary>
        /// Turns a failure into a readable message. For an HTTP error it also keeps the status and
        /// body. The server body goes into the message only when errorHandlingFunc is given, and
        /// for 500 it is added without going through that function.
        /// </summary>
        static ServerResponse HandleErrors(Exception ex, string type, Func<string, string, string> errorHandlingFunc = null)
        {
            ServerResponse serverResponse = new ServerResponse();

            string error = string.Format("Podczas wykonywania żądania do serwera {0} wystąpił błąd.", type);
            if (ex is WebException)
            {
                WebException webEx = ex as WebException;

                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    if (webEx.Response != null)
                    {
                        // Disposing the error response releases its connection. Leaving it open
                        // can block later requests to the same host.
                        using (WebResponse resp = webEx.Response)
                        {
                            HttpWebResponse httpResp = (HttpWebResponse)resp;

                            using (System.IO.Stream respStream = resp.GetResponseStream())
                            {
                                logger.WriteInfo(string.Format("Serwer {0} zwrócił kod HTTP: {1} ({2})", type, (int)httpResp.StatusCode, httpResp.StatusDescription));
                                logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{httpResp.Headers}");

                                serverResponse.ContentType = httpResp.ContentType;
                                serverResponse.StatusCode = httpResp.StatusCode;
                                serverResponse.StatusDescription = httpResp.StatusDescription;
                                serverResponse.Content = ToByteArray(respStream);

                                var reader = Encoding.UTF8.GetString(serverResponse.Content);

                                logger.WriteInfo("Odpowiedź serwera " + type + ": " + Environment.NewLine + reader);

                                if (errorHandlingFunc != null)
                                {
                                    if (httpResp.StatusCode == HttpStatusCode.BadRequest)
                                    {
                                        reader = errorHandlingFunc(reader, "Podano nieprawidłowe parametry żądania.");
                                    }
                                    else if (httpResp.StatusCode == HttpStatusCode.Unauthorized)
                                    {
                                        reader = errorHandlingFunc(reader, "Wskazany w żądaniu podmiot nie posiada aktywnego konta w Systemie P1 lub nie posiada żadnych uprawnienia lub token uwierzytelniający utracił ważność lub sygnatura tokenu jest niepoprawna.");
                                    }
                                    else if (httpResp.StatusCode == (HttpStatusCode)422)
                                    {
                                        reader = errorHandlingFunc(reader, "Podano nieprawidłowe parametry tokenu autoryzacyjnego.");
                                    }
                                    else if (httpResp.StatusCode == HttpStatusCode.InternalServerError)
                                    {
                                        reader = "Wystąpił błąd wewnętrzny, który uniemożliwił realizację usługi. " + reader;
                                    }

                                    error = string.Format("Podczas wykonywania żądania do serwera {0} wystąpił błąd z kodem HTTP: {1} ({2}). {3}", type, (int)httpResp.StatusCode, httpResp.StatusDescription, reader);
                                }
                                else
                                {
                                    error = string.Format("Podczas wykonywania żądania do serwera {0} wystąpił błąd z kodem HTTP: {1} ({2}).", type, (int)httpResp.StatusCode, httpResp.StatusDescription);
                                }
                            }
                        }
                    }
                }
                else
                {
                    logger.WriteInfo(string.Format("Status wyjątku błędu komunikacyjnego: {0}", webEx.Status));
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.Timeout: error = "Wystąpił błąd przekroczenia czasu operacji (timeout)."; break;
                        case WebExceptionStatus.SecureChannelFailure: error = "Wystąpił błąd podczas tworzenia bezpiecznego kanału komunikacji (SSL\\TLS)."; break;
                        case WebExceptionStatus.NameResolutionFailure: error = "Wystąpił błąd podczas rozwiązywania nazwy serwera usługi lub komputer nie ma połączenia z siecią."; break;
                        case WebExceptionStatus.ConnectFailure: error = "Wystąpił błąd połączenia do serwera usługi lub komputer nie ma połączenia z siecią."; break;
                        // Transport failures with no HTTP response get messages that depend on the
                        // status value.
                        default: error = string.Format("Wystąpił błąd komunikacji typu: '{0}'.", webEx.Status); break;
                    }
                }

            }
            else
                error = string.Format("{0} Błąd: '{1}'", error, ex);

            serverResponse.Error = error;

            return serverResponse;
        }

        static byte[] ToByteArray(Stream stream)
        {
            // Reads until the end of the stream in 32 KB chunks. An empty body gives an empty
            // array.
            byte[] buffer = new byte[32768];
            MemoryStream ms = new MemoryStream();
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
            return ms.ToArray();
        }
    }
}
