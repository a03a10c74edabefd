using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace dorleNor.Common.Library
{
	public class SimplySignService : IDisposable
	{
		protected readonly Logger logger = Logger.GetInstance(Config.Instance);

		private readonly Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>> addresses = new Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>>()
		{
			{ SimplySignEnvTypes.Test, new Dictionary<SimplySignAddressTypes, string>() { { SimplySignAddressTypes.AccessToken, "https://model.simplysign.webnotarius.pl/idp/oauth2.0/accessToken" } } },
			{ SimplySignEnvTypes.Prod, new Dictionary<SimplySignAddressTypes, string>() { { SimplySignAddressTypes.AccessToken, "https://cloudsign.webnotarius.pl/idp/oauth2.0/accessToken" } } }
		};
		protected readonly SimplySignEnvTypes envType;
		private string clientId;
		private string username;
		private string token;
		private string apiToken;
		private readonly bool createApiToken;

		private SimplySignService() { }

		private SimplySignService(bool prodConfig)
			: this()
		{
			envType = prodConfig ? SimplySignEnvTypes.Prod : SimplySignEnvTypes.Test;
			Configure(addresses);
		}

		/// <summary>
		/// Z ustawieniem AdresSimplySign w pliku konfiguracji usługi są pod tym adresem, z tą samą ścieżką.
		/// </summary>
		protected static void Configure(Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>> addresses)
		{
			string configured = Config.Instance.AdresSimplySign;
			if (!Utils.HasValue(configured, true))
			{
				return;
			}

			foreach (var environment in addresses.Values)
			{
				foreach (var type in new List<SimplySignAddressTypes>(environment.Keys))
				{
					environment[type] = configured.TrimEnd('/') + new Uri(environment[type]).AbsolutePath;
				}
			}
		}
		/// <summary>
		/// Constructor including the data to retrieve a new API Token.
		/// </summary>
		/// <param name="prodConfig">Indicator whether to use production or test environment.</param>
		/// <param name="clientId">Application ID (integration ID) from WebNotarius.</param>
		/// <param name="username">Username.</param>
		/// <param name="token">Plaintext password.</param>
		public SimplySignService(bool prodConfig, string clientId, string username, string token)
			: this(prodConfig)
		{
			this.clientId = clientId;
			this.username = username;
			this.token = token;
			createApiToken = true;
		}
		/// <summary>
		/// Constructor without the data for retrieving a new API Token.
		/// </summary>
		/// <param name="prodConfig">Indicator whether to use production or test environment.</param>
		/// <param name="apiToken">API Token.</param>
		public SimplySignService(bool prodConfig, string apiToken)
			: this(prodConfig)
		{
			createApiToken = false;
			this.apiToken = apiToken;
		}

		/// <summary>
		/// Retrieves a new API Token.
		/// </summary>
		/// <returns></returns>
		public string GetApiToken()
		{
			return GetApiToken(out int _);
		}
		/// <summary>
		/// Retrieves a new API Token.
		/// </summary>
		/// <param name="expiresIn">API Token expiration (in seconds).</param>
		/// <returns></returns>
		public string GetApiToken(out int expiresIn)
		{
			expiresIn = 0;
			// A preset or previously set API token short-circuits the request; expiresIn then
			// stays 0 because no expiry is known.
			if (!string.IsNullOrEmpty(apiToken))
			{
				return apiToken;
			}

			var uri = addresses[envType][SimplySignAddressTypes.AccessToken];
			var parameters = new Dictionary<string, string>
			{
				{ "grant_type", "password" },
				{ "client_id", clientId },
				{ "username", username },
				{ "password", token }
			};
			// The credentials travel form-encoded in the body, never in the address.
			using (HttpClient httpClient = new HttpClient())
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				// Only the address is logged, so the password does not reach the log.
				logger.WriteInfo("Pobieranie API Token z adresu: " + addresses[envType][SimplySignAddressTypes.AccessToken]);
				using (var response = httpClient.PostAsync(new Uri(uri), new FormUrlEncodedContent(parameters)).Result)
				{
					logger.WriteInfo(string.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
					if (response.IsSuccessStatusCode)
					{
						TokenResponse authResObj = null;
						try
						{
							string authRes = response.Content.ReadAsStringAsync().Result;
							authResObj = JsonConvert.DeserializeObject<TokenResponse>(authRes);
						}
						catch (Exception ex)
						{
							throw new HandledException("Wystąpił błąd podczas pobierania zawartości odpowiedzi z serwera podczas uwierzytelniania.", ex);
						}
						if (authResObj != null && !string.IsNullOrEmpty(authResObj.AccessToken))
						{
							expiresIn = authResObj.ExpiresIn;
							return authResObj.AccessToken;
						}
						else
						{
							throw new HandledException("Wystąpił błąd podczas procesu uwierzytelniania: serwer zwrócił nieobsługiwany komunikat lub pusty token uwierzytelniający.");
						}
					}
					else if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						throw new HandledException("Wystąpił błąd: nieprawidłowy token.");
					}
					else
					{
						throw new HandledException(string.Format("Wystąpił błąd podczas pobierania uwierzytelniania: serwer zwrócił kod HTTP {0} ({1}).", response.StatusCode, response.ReasonPhrase));
					}
				}
			}
		}
		protected string SerializeJson(object toSerialize)
		{
			return JsonConvert.SerializeObject(toSerialize, new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore,
				Formatting = Formatting.Indented
			});
		}
		/// <summary>
		/// Parameters are joined in dictionary enumeration order; null values become empty strings.
		/// Example: {a=1, b=null} gives "uri?a=1&amp;b=".
		/// </summary>
		protected static string AttachParameters(string uri, Dictionary<string, string> parameters)
		{
			var sb = new StringBuilder();
			var first = "?";
			foreach (var parameter in parameters)
			{
				// The first pair is prefixed with '?' and later ones with '&', so the uri must not
				// already contain a query.
				sb.Append(first + parameter.Key + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty));
				first = "&";
			}
			return uri + sb;
		}
		protected void ValidateOrSetSignParams(string pem, string toSign)
		{
			if (string.IsNullOrEmpty(pem))
			{
				throw new HandledException("Brak certyfikatu do podpisu.");
			}
			if (string.IsNullOrEmpty(toSign))
			{
				throw new HandledException("Brak pliku do podpisu.");
			}
		}
		protected void ValidateCredentialsParams(string cardNo, string pin)
		{
			if (string.IsNullOrEmpty(cardNo))
			{
				throw new HandledException("Brak numeru karty.");
			}
			if (string.IsNullOrEmpty(pin))
			{
				throw new HandledException("Brak numeru PIN.");
			}
			// PIN length is inclusive at both ends: 6 and 64 characters pass, 5 and 65 fail.
			if (pin.Length < 6 || pin.Length > 64)
			{
				throw new HandledException($"PIN musi mieć od {6} do {64} znaków.");
			}
		}

		#region Public
		/// <summary>
		/// Updates a plaintext password.
		/// </summary>
		/// <param name="pin">Plaintext password.</param>
		public void SetNewToken(string pin)
		{
			// This replaces the password used for the password grant; it has no effect while an
			// API token is set.
			token = pin;
		}
		/// <summary>
		/// Updates an API Token.
		/// </summary>
		/// <param name="apiToken">API Token.</param>
		public void SetNewApiToken(string apiToken)
		{
			this.apiToken = apiToken;
		}
		/// <summary>
		/// Checks availability of parameters.
		/// </summary>
		public void ValidateParams()
		{
			// Only the credentials for the mode chosen at construction are checked.
			if (createApiToken)
			{
				if (string.IsNullOrEmpty(clientId))
				{
					throw new HandledException("Brak ID integracji.");
				}
				if (string.IsNullOrEmpty(username))
				{
					throw new HandledException("Brak nazwy użytkownika.");
				}
				if (string.IsNullOrEmpty(token))
				{
					throw new HandledException("Brak tokena użytkownika.");
				}
			}
			else if (string.IsNullOrEmpty(apiToken))
			{
				throw new HandledException("Brak API Token.");
			}
		}

		/// <summary>
		/// This only clears the stored strings; nothing else is released, and the instance can
		/// still be called afterwards.
		/// </summary>
		public void Dispose()
		{
			apiToken = null;
			token = null;
			clientId = null;
			username = null;
		}
		#endregion
	}
}
