/*
 * Sends HTTP requests to the ZM service and turns the outcome into a ServerResponse or an
 * exception. Both public entry points go through SendRequestWithResendIfTlsFailed, which calls
 * SendRequest and repeats it once after a secure-channel failure. Send turns any exception into a
 * ServerResponse with Error set. SendWithErrorHandling throws with the message built by
 * HandleErrors and returns the body only for HTTP 200. Request headers and bodies, and response
 * headers and bodies, are written to the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
	public static class ZMClient
	{
		/// <summary>
		/// Server label used in log lines and error messages.
		/// </summary>
		private const string ZM = "ZM";
		/// <summary>
		/// Default request and read/write timeout in milliseconds, 10 seconds.
		/// </summary>
		private const int TIMEOUT = 10000;

		private static readonly Logger logger = Logger.GetInstance(Config.Instance);

		#region Private methods

		/// <summary>
		/// Wewnętrzna metoda służąca do komunikacji HTTP z zasobem
		/// </summary>
		private static ServerResponse SendRequest(string url, string method, string type, string data = null, 
			string requestContentType = null, string responseAccept = null, string[] allowedResponseContentTypes = null,
			string initContext = null, X509Certificate2 tlsCert = null, string bearerToken = null,
			int timeout = ZMClient.TIMEOUT)
		{
			method = method.ToUpper();
			// The method is uppercased first, so 'post' and 'POST' behave the same. Only POST and
			// PUT send data as a body; for other methods data is appended after '?' without
			// encoding, so GET with 'a=1' calls 'url?a=1'.
			bool isMethodAllowContent = method == "POST" || method == "PUT";

			// Żądanie nie może mieć doklejonych parametrów request body dla tego rodzaju zapytań
			if ((data.HasValue(true)) && !isMethodAllowContent)
				url += "?" + data;

			HttpWebRequest client = (HttpWebRequest)System.Net.WebRequest.Create(url);
			client.Method = method;

			logger.WriteInfo("Wysyłanie żądania " + client.Method + " " + url);

			// Certyfikat TLS
			if (tlsCert != null)
			{
				// These ServicePointManager settings are static, so they also apply to later
				// requests in the process. Server certificates are accepted only when there are no
				// policy errors, and the protocol is set to TLS 1.2.
				ServicePointManager.ServerCertificateValidationCallback
					= (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				// The certificate is presented as the client certificate during the TLS handshake.
				client.ClientCertificates.Add(tlsCert);
				logger.WriteInfo("Dodano certyfikat TLS");
			}

			if (!string.IsNullOrEmpty(requestContentType))
				client.ContentType = requestContentType;

			if (!string.IsNullOrEmpty(responseAccept))
				client.Accept = responseAccept;

			if (!string.IsNullOrEmpty(initContext))
				client.Headers["Kontekst-uuidZdarzeniaInicjujacego"] = initContext;

			if (!string.IsNullOrEmpty(bearerToken))
				client.Headers["Authorization"] = $"Bearer {bearerToken}";

			// Timeout limits GetResponse and GetRequestStream, ReadWriteTimeout each read or write
			// on the streams; both get the same value.
			client.Timeout = timeout;
			client.ReadWriteTimeout = timeout;
			// The bearer token is a secret, so only the other headers are logged with their values.
			logger.WriteInfo($"Nagłówki żądania: {Environment.NewLine}{string.Concat(client.Headers.AllKeys.Select(k => $"{k}: {(k == "Authorization" ? "***" : client.Headers[k])}{Environment.NewLine}"))}");

			// ContentLength is the UTF-8 byte count, not the character count, so a Polish letter
			// such as 'ą' counts as two bytes.
			if (data.HasValue(true) && isMethodAllowContent)
			{
				byte[] requestBytes = Encoding.UTF8.GetBytes(data);
				client.ContentLength = requestBytes.Length;
				logger.WriteInfo("Zawartość żądania: " + Environment.NewLine + data);
				using (var stream = client.GetRequestStream())
				{
					stream.Write(requestBytes, 0, requestBytes.Length);
				}
			}

			// GetResponse throws a WebException for error status codes such as 4xx and 5xx; those
			// responses are read in HandleErrors instead.
			using (HttpWebResponse response = (HttpWebResponse)client.GetResponse())
			{
				ServerResponse result = new ServerResponse();
				result.StatusCode = response.StatusCode;
				result.StatusDescription = response.StatusDescription;
				result.ContentType = response.ContentType;
				logger.WriteInfo($"Serwer {type} zwrócił kod HTTP: {(int)response.StatusCode} ({response.StatusDescription})");
				logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{response.Headers}");
				// A null list accepts any content type. Otherwise the ContentType header must
				// equal an entry exactly, parameters included, so 'application/json;
				// charset=utf-8' does not match 'application/json'.
				if (allowedResponseContentTypes == null
				   || allowedResponseContentTypes.Contains(response.ContentType))
					using (Stream receiveStream = response.GetResponseStream())
					{
						result.Content = ToByteArray(receiveStream);
						logger.WriteInfo("Odpowiedź serwera " + type + ": " +
							Environment.NewLine + Encoding.UTF8.GetString(result.Content));
					}
				else
				{
					throw new Exception($"Nieprawidłowy typ odpowiedzi '{response.ContentType}'");
				}

				return result;
			}
		}

		/// <summary>
		/// W przypadku awarii certyfikatu powoduje wysłanie żądania drugi raz
		/// </summary>
		private static ServerResponse SendRequestWithResendIfTlsFailed(string url, string method,
			string data = null, string requestContentType = null, string responseAccept = null,
			string[] allowedResponseContentTypes = null, string initContext = null,
			X509Certificate2 tlsCert = null, string bearerToken = null, int timeout = TIMEOUT)
		{
			// One retry, only for SecureChannelFailure, and the body is sent again. Any other
			// exception, or a failure of the second attempt, propagates to the caller.
			try
			{
				return SendRequest(url, method, ZM, data, requestContentType, responseAccept, allowedResponseContentTypes,
					initContext, tlsCert, bearerToken, timeout);
			}
			catch (WebException ex) when (ex.Status == WebExceptionStatus.SecureChannelFailure)
			{
				// Certyfikat TLS mógł być niekorektnie zwrócony więc komunikacja rzuciła wyjątek
				// Ponawiam żądanie pobierania raportu
				return SendRequest(url, method, ZM, data, requestContentType, responseAccept, allowedResponseContentTypes,
					initContext, tlsCert, bearerToken, timeout);
			}
		}

		/// <summary>
		/// Buduje odpowiedź z opisem błędu na podstawie wyjątku
		/// </summary>
		private static ServerResponse HandleErrors(Exception ex, string type, Func<string, string, string> errorHandlingFunc = null)
		{
			// Builds a ServerResponse whose Error holds a readable message; status and Content are
			// filled only for a protocol error that carries a response.
			ServerResponse result = new ServerResponse();
			string error = "Podczas wykonywania żądania do serwera " + type + " wystąpił błąd.";

			if (ex is WebException webException)
			{
				// ProtocolError means the server answered with an error status, so its body is
				// read and logged. Without a response object the generic message is kept.
				if (webException.Status == WebExceptionStatus.ProtocolError)
				{
					if (webException.Response != null)
					{
						using (WebResponse webResponse = webException.Response)
						{
							HttpWebResponse response = (HttpWebResponse)webResponse;
							using (Stream receiveStream = webResponse.GetResponseStream())
							{
								logger.WriteInfo($"Serwer {type} zwrócił kod HTTP: {(int)response.StatusCode} ({response.StatusDescription})");
								logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{response.Headers}");
								result.ContentType = response.ContentType;
								result.StatusCode = response.StatusCode;
								result.StatusDescription = response.StatusDescription;
								result.Content = ToByteArray(receiveStream);
								string responseText = Encoding.UTF8.GetString(result.Content);
								logger.WriteInfo("Odpowiedź serwera " + type + ": " + Environment.NewLine + responseText);

								// For 400, 401 and 422, errorHandlingFunc gets the body and a
								// default description, and its return value replaces the body
								// text. A 500 gets a fixed prefix instead, and other codes keep
								// the raw body.
								if (errorHandlingFunc != null)
								{
									if (response.StatusCode == HttpStatusCode.BadRequest)
										responseText = errorHandlingFunc.Invoke(responseText, "Podano nieprawidłowe parametry żądania.");
									else if (response.StatusCode == HttpStatusCode.Unauthorized)
										responseText = errorHandlingFunc.Invoke(responseText, "Wskazany w żądaniu podmiot nie posiada aktywnego konta w Systemie P1 lub nie posiada żadnych uprawnienia lub token uwierzytelniający utracił ważność lub sygnatura tokenu jest niepoprawna.");
									else if (response.StatusCode == (HttpStatusCode)422)
										responseText = errorHandlingFunc.Invoke(responseText, "Podano nieprawidłowe parametry tokenu autoryzacyjnego.");
									else if (response.StatusCode == HttpStatusCode.InternalServerError)
										responseText = "Wystąpił błąd wewnętrzny, który uniemożliwił realizację usługi. " + responseText;

									error = $"Podczas wykonywania żądania do serwera {type} wystąpił błąd z kodem HTTP: {(int)response.StatusCode} ({response.StatusDescription}). {responseText}";
								}
								else
								{
									error = $"Podczas wykonywania żądania do serwera {type} wystąpił błąd z kodem HTTP: {(int)response.StatusCode} ({response.StatusDescription}).";
								}
							}
						}
					}
				}
				else
				{
					// Failures without an HTTP response map to a fixed message per status;
					// unlisted statuses show the enum name.
					logger.WriteInfo($"Status wyjątku błędu komunikacyjnego: {webException.Status}");
					switch (webException.Status)
					{
						case WebExceptionStatus.Timeout:
							error = "Wystąpił błąd przekroczenia czasu operacji (timeout).";
							break;

						case WebExceptionStatus.SecureChannelFailure:
							error = "Wystąpił błąd podczas tworzenia bezpiecznego kanału komunikacji (SSL\\TLS).";
							break;

						case WebExceptionStatus.NameResolutionFailure:
							error = "Wystąpił błąd podczas rozwiązywania nazwy serwera usługi lub komputer nie ma połączenia z siecią.";
							break;

						case WebExceptionStatus.ConnectFailure:
							error = "Wystąpił błąd połączenia do serwera usługi lub komputer nie ma połączenia z siecią.";
							break;

						default:
							error = $"Wystąpił błąd komunikacji typu: '{webException.Status}'.";
							break;
					}
				}
			}
			else
			{
				// Other exceptions keep the generic text and append ex.ToString(), which includes
				// the type and stack trace.
				error = $"{error} Błąd: '{ex}'";
			}

			result.Error = error;
			return result;
		}

		/// <summary>
		/// Odczytuje całą zawartość strumienia
		/// </summary>
		private static byte[] ToByteArray(Stream stream)
		{
			// Copies the stream in 32 KB chunks until Read returns 0, so the whole body is read
			// whatever Content-Length says.
			byte[] buffer = new byte[32768];
			MemoryStream memoryStream = new MemoryStream();
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				memoryStream.Write(buffer, 0, read);
			}
			return memoryStream.ToArray();
		}
		#endregion

		#region Public API

		/// <summary>
		/// Wysyła żądanie http
		/// </summary>
		public static ServerResponse Send(string url, string method, string data = null, string requestContentType = null, string responseAccept = null,
			string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null,
			string bearerToken = null, int timeout = TIMEOUT)
		{
			try
			{
				// Failures come back as a ServerResponse with Error set rather than as exceptions,
				// so callers check Error.
				return SendRequestWithResendIfTlsFailed(url, method, data, requestContentType, responseAccept,
					allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
			}
			catch (Exception ex)
			{
				return HandleErrors(ex, ZM);
			}
		}

		/// <summary>
		/// W przypadku błędu wysyłania żeądania rzuca wyjątek.
		/// </summary>
		public static byte[] SendWithErrorHandling(string url, string method, string data = null, string requestContentType = null, string responseAccept = null,
			string[] allowedResponseContentTypes = null, string initContext = null, X509Certificate2 tlsCert = null,
			string bearerToken = null, int timeout = TIMEOUT, Func<string, string, string> errorHandlingFunc = null)
		{
			ServerResponse response;
			try
			{
				response = SendRequestWithResendIfTlsFailed(url, method, data, requestContentType, responseAccept,
					allowedResponseContentTypes, initContext, tlsCert, bearerToken, timeout);
			}
			catch (Exception ex)
			{
				// Only this entry point passes errorHandlingFunc, so only here are the 400, 401
				// and 422 bodies rewritten.
				throw new Exception(HandleErrors(ex, ZM, errorHandlingFunc).Error);
			}

			if (response != null)
			{
				// Only 200 counts as success; any other status that did not throw, such as 204 No
				// Content, falls through to the exception below.
				if (response.StatusCode == HttpStatusCode.OK)
				{
					return response.Content;
				}
			}

			throw new Exception($"Wystąpił błąd z kodem HTTP: {response.StatusCode} ({response.StatusDescription})");
		}
		#endregion
	}
}
