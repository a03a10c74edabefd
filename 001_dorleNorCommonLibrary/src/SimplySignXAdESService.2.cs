/*
 * Wraps a remote XAdES signing service over HTTP. It can list a user's card certificates, sign an
 * XML document in one call using card credentials, or prepare a signature for an external signer
 * and send the value back. Each operation follows the same task pattern: a POST or PUT starts a
 * task whose JSON reply carries a state, a wait time and a link. CheckTask polls that link until a
 * 303 reports it done, and GetResultTask downloads what the final link points to. The endpoint
 * table is chosen by envType, and the bearer token comes from GetApiToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Text;
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
	/// <summary>
	/// Usługa SimplySign dla XAdES
	/// </summary>
	public class SimplySignXAdESService : SimplySignService
	{
		/// <summary>
		/// Dokumentacja za zakładką SIGNATURE FORMAT
		/// https://simplysign.pl/dokumentacja-api/dokumentacja/
		/// </summary>
		private readonly Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>> addresses = new Dictionary<SimplySignEnvTypes, Dictionary<SimplySignAddressTypes, string>>
		{
			{
				SimplySignEnvTypes.Test,
				new Dictionary<SimplySignAddressTypes, string>
				{
					{
						SimplySignAddressTypes.XadesFormat,
						"https://model.simplysign.webnotarius.pl/sfsx/1.0/signature/format"
					},
					{
						SimplySignAddressTypes.XadesSignatureValue,
						"https://model.simplysign.webnotarius.pl/sfsx/1.0/signature/format/signaturevalue"
					},
					{
						SimplySignAddressTypes.XadesSignature,
						"https://model.simplysign.webnotarius.pl/sfsx/1.0/signature"
					},
					{
						SimplySignAddressTypes.SCSCreateTask,
						"https://model.simplysign.webnotarius.pl/card/v1/certificates/tasks"
					}
				}
			},
			{
				SimplySignEnvTypes.Prod,
				new Dictionary<SimplySignAddressTypes, string>
				{
					{
						SimplySignAddressTypes.XadesFormat,
						"https://cloudsign.webnotarius.pl/sfsx/1.0/signature/format"
					},
					{
						SimplySignAddressTypes.XadesSignatureValue,
						"https://cloudsign.webnotarius.pl/sfsx/1.0/signature/format/signaturevalue"
					},
					{
						SimplySignAddressTypes.XadesSignature,
						"https://cloudsign.webnotarius.pl/sfsx/1.0/signature"
					},
					{
						SimplySignAddressTypes.SCSCreateTask,
						"https://cloudsign.webnotarius.pl/card/v1/certificates/tasks"
					}
				}
			},
		};

		/// <summary>
		/// Both constructors pass their arguments unchanged to the base constructor and add no
		/// state of their own.
		/// </summary>
		public SimplySignXAdESService(bool prodConfig, string apiToken) : base(prodConfig, apiToken) { }

		public SimplySignXAdESService(bool prodConfig, string clientId, string username, string token) : base(prodConfig, clientId, username, token) { }

		/// <summary>
		/// Pozyskanie uprawnień
		/// </summary>
		/// <param name="content"></param>
		/// <param name="onlyActive"></param>
		/// <returns></returns>

		private List<UserCerts> PerapreCertList(string content, bool onlyActive = true)
		{
			// Joins two kinds of data from one response body: a JSON array of card details and PEM
			// certificate blocks. A certificate is returned only if its thumbprint matches a
			// detail entry.
			var result = new List<UserCerts>();
			var detailInfo = new List<SimplySignListDetails>();
			// Without RegexOptions.Singleline, '.' does not match line breaks, so the JSON array
			// is found only if it sits on one line. If nothing matches, detailInfo stays empty and
			// the method returns an empty list.
			var jsonData = Regex.Match(content, @"\[\{.+\}\]");
			if (jsonData.Success)
			{
				detailInfo = JsonConvert.DeserializeObject<List<SimplySignListDetails>>(jsonData.Value);
				// Entries without a fingerprint are dropped here, so the ToLower call in the
				// lookup below never runs on a null fingerprint.
				detailInfo.RemoveAll(x => string.IsNullOrEmpty(x.Fingerprint));
			}
			// Group 1 is only the base64 body between the markers, which is decoded into a
			// certificate. Group 0 keeps the whole block, markers included, and that full block is
			// stored as PEM.
			var matches = Regex.Matches(content, @"-----BEGIN CERTIFICATE-----([^-]+)-----END CERTIFICATE-----");
			foreach (Match m in matches)
			{
				if (m.Success && m.Groups.Count > 1)
				{
					var cert = new X509Certificate2(Convert.FromBase64String(m.Groups[1].Value));
					// Fingerprint and thumbprint are compared after lowercasing both, so hex case
					// does not matter. If several detail entries share a fingerprint, only the
					// first supplies CardNo.
					var details = detailInfo.FirstOrDefault(x => x.Fingerprint.ToLower() == (cert.Thumbprint ?? string.Empty).ToLower());
					if (details != null)
					{
						var curDate = DateTime.UtcNow;
						// Both bounds are inclusive. When onlyActive is false, the validity check
						// is ignored and every matched certificate is kept.
						var valid = curDate >= cert.NotBefore && curDate <= cert.NotAfter;
						if (!onlyActive || valid)
						{
							result.Add(new UserCerts()
							{
								PEM = m.Groups[0].Value,
								NotAfter = cert.NotAfter,
								NotBefore = cert.NotBefore,
								Subject = cert.Subject,
								Issuer = cert.Issuer,
								SerialNumber = cert.GetSerialNumberString(),
								Thumbprint = cert.Thumbprint,
								CardNo = details.CardNo,
							});
						}
					}
				}
			}

			// The newest certificate by start of validity comes first, so callers that take the
			// first entry get the most recently issued one.
			return result.OrderByDescending(x => x.NotBefore).ToList();
		}

		/// <summary>
		/// Pobranie domyślnej konfiguracji
		/// </summary>
		/// <returns></returns>
		private string GetDefaultConfig(string cardNo = null, string pin = null)
		{
			// Builds the default parameters for an enveloped XAdES-BES signature using RSA with
			// SHA-256. Sign and SignExternal use it whenever no config string is given.
			var config = new SimplySignConfigFile
			{
				Settings = new SimplySignXAdESSettings
				{
					Template = "xades-bes-enveloped",
					Profile = "xades-bes",
					TransformType = "enveloped",
					SignatureMethod = "rsa_sha256",
					DigestMethod = "sha256",
					EnvelopedTransform = "XPATH"
				}
			};
			// Credentials are attached only when both values are non-empty. SignExternal passes
			// nulls, so its config carries settings only.
			if (!string.IsNullOrEmpty(cardNo) && !string.IsNullOrEmpty(pin))
			{
				config.Credentials = new SimplySignCredentials
				{
					Card = cardNo,
					Pin = BitConverter.ToString(Encoding.Default.GetBytes(pin)).Replace("-", "")
				};
			}
			return SerializeJson(config);
		}

		/// <summary>
		/// Polls a task link and returns the link from the 303 "done" reply. Every other outcome,
		/// apart from a 200 "pending", ends in an exception.
		/// </summary>
		private string CheckTask(string token, string uri)
		{
			// The condition is checked after each pass with a post-decrement, giving 6 requests in
			// all: 5, 4, 3, 2 and 1 pass the check, and 0 ends the loop. A "pending" reply's
			// continue also goes through this check.
			int attempts = 5;
			do
			{
				var resultJson = String.Empty;
				var handler = new HttpClientHandler();
				// Redirects are turned off so the 303 reaches this code with its JSON body instead
				// of being followed automatically.
				handler.AllowAutoRedirect = false;

				using (HttpClient client = new HttpClient(handler))
				{
					// This is a process-wide setting. It changes the protocol for every later
					// ServicePointManager-based connection, not just this client.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
					client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
					logger.WriteInfo("Sprawdzanie wyniku zadania pod adresem: " + uri);
					using (HttpResponseMessage response = client.GetAsync(new Uri(uri)).Result)
					{
						logger.WriteInfo(String.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
						resultJson = response.Content.ReadAsStringAsync().Result;
						logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + resultJson);
						// The body is parsed before the status code is checked, because the 200,
						// 400 and 303 branches all read fields from it.
						var atomResponse = JsonConvert.DeserializeObject<AtomResponse>(resultJson);
						if (response.StatusCode == HttpStatusCode.OK)
						{
							if (atomResponse.State == "pending")
							{
								// Waits for the server-suggested time, then moves to the attempt
								// check, so the total wait grows with PingAfter across passes.
								Thread.Sleep(atomResponse.PingAfter);
								continue;
							}
							else if (atomResponse.State == "failed")
							{
								throw new HandledException(String.Format("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd '{0}' ('{1}').", atomResponse.Detail, atomResponse.Message));
							}
							else throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił nieobsługiwany stan (kod HTTP 200).");
						}
						else if (response.StatusCode == HttpStatusCode.BadRequest)
						{
							// Known error codes in Message are turned into specific user-facing
							// messages. Unknown codes include both Detail and Message. A 400 with
							// no Message reports the status number instead.
							if (!string.IsNullOrEmpty(atomResponse.Message))
							{
								var messageCode = atomResponse.Message;
								switch (messageCode)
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
										throw new HandledException(String.Format("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd '{0}' ('{1}').", atomResponse.Detail, atomResponse.Message));
								}
							}
							else
							{
								throw new HandledException(String.Format("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił błąd HTTP: {0} ('{1}').", (int)response.StatusCode, atomResponse.Detail));
							}
						}
						else if (response.StatusCode == HttpStatusCode.SeeOther) // 303
						{
							// A 303 counts as success only when the state is "done". The returned
							// Link is then passed to GetResultTask by the callers.
							if (atomResponse.State == "done")
							{
								return atomResponse.Link;
							}
							else throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił nieobsługiwany stan (kod HTTP 303).");
						}
						else
						{
							throw new HandledException(String.Format("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: serwer zwrócił kod HTTP {0} ({1}).", response.StatusCode, response.ReasonPhrase));
						}
					}
				}
			} while (attempts-- > 0);
			throw new HandledException("Wystąpił błąd podczas pobierania sprawdzania dostępności rezultatu operacji: przekroczono liczbę prób odpytywania.");
		}

		/// <summary>
		/// Wystaw zadanie do taska
		/// </summary>
		/// <param name="token"></param>
		/// <param name="uri"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private string PostData(string token, string uri, string data = "")
		{
			// Starts a task with a JSON POST, whose body is empty by default. It then hands the
			// reply's link to CheckTask and returns the link that CheckTask yields.
			var handler = new HttpClientHandler();
			handler.AllowAutoRedirect = false;
			using (var client = new HttpClient(handler))
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

				var httpContent = new StringContent(data);
				httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				logger.WriteInfo("Wysyłanie danych pod adres: " + uri);
				using (HttpResponseMessage response = client.PostAsync(new Uri(uri), httpContent).Result)
				{
					logger.WriteInfo(String.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
					if (response.IsSuccessStatusCode)
					{
						var resultJson = response.Content.ReadAsStringAsync().Result;
						if (!string.IsNullOrEmpty(resultJson))
						{
							logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + resultJson);
							var atomResponse = JsonConvert.DeserializeObject<AtomResponse>(resultJson);
							if (atomResponse != null)
							{
								// The wait happens only for a pending state with a positive
								// PingAfter. CheckTask is called in every case where a reply was
								// parsed, whatever its state.
								if (atomResponse.State == "pending" && atomResponse.PingAfter > 0)
								{
									Thread.Sleep(TimeSpan.FromMilliseconds(atomResponse.PingAfter));
								}
								return CheckTask(token, atomResponse.Link);
							}
						}
						// This line is reached when the body is empty or deserializes to null.
						throw new HandledException(String.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}', serwer pustą odpowiedź.", uri));
					}
					else
					{
						throw new HandledException(String.Format("Wystąpił błąd podczas pobierania rezultatu operacji z adresu '{0}': serwer zwrócił kod HTTP {1} ({2}).", uri, response.StatusCode, response.ReasonPhrase));
					}
				}
			}
		}

		/// <summary>
		/// Downloads the final result as raw text and treats an empty body as an error. Callers
		/// parse the text themselves.
		/// </summary>
		private string GetResultTask(string token, string uri, bool acceptMultiPartForm = false)
		{
			var handler = new HttpClientHandler();
			handler.AllowAutoRedirect = false;
			using (var client = new HttpClient(handler))
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				// The certificate listing asks for multipart/form-data in addition to JSON.
				// PerapreCertList searches that raw text by regex rather than parsing the
				// multipart structure.
				if (acceptMultiPartForm)
				{
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));
				}
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
				logger.WriteInfo("Pobieranie wyniku zadania z adresu: " + uri);
				using (HttpResponseMessage response = client.GetAsync(new Uri(uri)).Result)
				{
					logger.WriteInfo(String.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
					if (response.IsSuccessStatusCode)
					{
						var resultContent = response.Content.ReadAsStringAsync().Result;
						if (!string.IsNullOrEmpty(resultContent))
						{
							return resultContent;
						}
						throw new HandledException(String.Format("Wystąpił błąd podczas pobierania wyniku operacji z adresu '{0}': serwer zwrócił pustą odpowiedź.", uri));
					}
					else
					{
						throw new HandledException(String.Format("Wystąpił błąd podczas pobierania rezultatu operacji z adresu '{0}': serwer zwrócił kod HTTP {1} ({2}).", uri, response.StatusCode, response.ReasonPhrase));
					}
				}
			}
		}

		/// <summary>
		/// Wystawianie zadanie do podpisu
		/// </summary>
		private string PostSignData(string uri, string token, string pem, string toSign, string config)
		{
			// Sends a three-part multipart form: the certificate under "certificate", the XML
			// under "files" and the JSON parameters under "params". The file names are fixed
			// regardless of input.
			var stringContentCert = new StringContent(pem);
			stringContentCert.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
			{
				Name = "certificate",
				FileName = "cert.pem"
			};
			stringContentCert.Headers.ContentType = new MediaTypeHeaderValue("text/plain")
			{
				CharSet = "US-ASCII"
			};
			stringContentCert.Headers.Add("Content-Transfer-Encoding", "8bit");
			var stringContentData = new StringContent(toSign);
			stringContentData.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
			{
				Name = "files",
				FileName = "test.xml"
			};
			stringContentData.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
			stringContentData.Headers.Add("Content-Transfer-Encoding", "binary");

			var stringContestConfig = new StringContent(config);

			stringContestConfig.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
			{
				Name = "params",
				FileName = "xades-bes-enveloped.json"
			};
			stringContestConfig.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			stringContestConfig.Headers.Add("Content-Transfer-Encoding", "binary");
			var handler = new HttpClientHandler();
			handler.AllowAutoRedirect = false;
			// Cookies are turned off, so each request carries only the bearer token and no stored
			// session state.
			handler.UseCookies = false;

			using (var client = new HttpClient(handler))
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

				// The boundary is a fresh GUID in "N" format, which is 32 hex digits with no
				// dashes.
				using (var content = new MultipartFormDataContent(String.Format("{0:N}", Guid.NewGuid())))
				{
					content.Add(stringContentCert);
					content.Add(stringContentData);
					content.Add(stringContestConfig);
					logger.WriteInfo("Wysyłanie dokumentu do podpisu pod adres: " + uri);
					using (HttpResponseMessage response = client.PostAsync(new Uri(uri), content).Result)
					{
						logger.WriteInfo(String.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
						if (response.IsSuccessStatusCode)
						{
							AtomResponse atomResponse = null;
							try
							{
								var resultJson = response.Content.ReadAsStringAsync().Result;
								logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + resultJson);
								atomResponse = JsonConvert.DeserializeObject<AtomResponse>(resultJson);
							}
							catch (Exception ex)
							{
								// Any read or parse failure is rethrown as HandledException with
								// the original exception kept as the inner exception.
								throw new HandledException("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsłużony komunikat", ex);
							}
							if (atomResponse != null)
							{
								// A "failed" state stops here. A "pending" state waits PingAfter
								// milliseconds first, and then both pending and other states are
								// polled through CheckTask.
								if (atomResponse.State == "failed")
								{
									throw new HandledException(String.Format("Wystąpił błąd operacji dostarczania pliku do podpisu: '{0}' ({1}).", atomResponse.Detail, atomResponse.Message));
								}
								else if (atomResponse.State == "pending")
								{
									Thread.Sleep(TimeSpan.FromMilliseconds((double)atomResponse.PingAfter));
								}
								var resultUri = CheckTask(token, atomResponse.Link);
								// The result is the body at the link that CheckTask returns. For
								// Sign this is the signed document, and for SignExternal it is the
								// data passed to SignatureValue.
								var result = GetResultTask(token, resultUri);
								return result;
							}
							else throw new HandledException("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsłużony komunikat.");
						}
						else
						{
							throw new HandledException(String.Format("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił kod HTTP {0} ({1}).", response.StatusCode, response.ReasonPhrase));
						}
					}
				}
			}
		}

		/// <summary>
		/// Przesłanie sygnatury
		/// </summary>
		private string SignatureValue(string token, string json)
		{
			// Sends the externally computed signature value with PUT, then follows the same task
			// chain as PostSignData to get the finished document.
			var uri = addresses[envType][SimplySignAddressTypes.XadesSignatureValue];
			// Unlike the other requests, this client uses a default handler, so its redirect and
			// cookie settings are the library defaults.
			using (var client = new HttpClient())
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				using (StringContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
				{
					logger.WriteInfo("Przesyłanie wartości podpisu pod adres: " + uri);
					using (HttpResponseMessage response = client.PutAsync(new Uri(uri), content).Result)
					{
						logger.WriteInfo(String.Format("Odebranie odpowiedzi z kodem HTTP: {0}", (int)response.StatusCode));
						if (!response.IsSuccessStatusCode)
						{
							throw new HandledException($"Wystąpił błąd podczas przesyłania wartości podpisu: serwer zwrócił kod HTTP {response.StatusCode} ({response.ReasonPhrase}).");
						}
						var resultContent = response.Content.ReadAsStringAsync().Result;
						if (!string.IsNullOrEmpty(resultContent))
						{
							logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + resultContent);
							var atomResponse = JsonConvert.DeserializeObject<AtomResponse>(resultContent);
							if (atomResponse != null)
							{
								if (atomResponse.State == "pending" && atomResponse.PingAfter > 0)
								{
									Thread.Sleep(TimeSpan.FromMilliseconds((double)atomResponse.PingAfter));
								}
								var resultUri = CheckTask(token, atomResponse.Link);
								var result = GetResultTask(token, resultUri);
								return result;
							}
						}
						throw new HandledException("Wystąpił błąd podczas pobierania wyniku operacji: serwer zwrócił pustą odpowiedź.");
					}
				}
			}
		}

		/// <summary>
		/// Pobranie uprawnień użytkowników
		/// </summary>
		public List<UserCerts> GetAllUserCerts(bool onlyActive = true)
		{
			// Starts a certificate-listing task, downloads its multipart result, and filters it
			// through PerapreCertList. The same token is used for both HTTP calls.
			var curToken = GetApiToken();
			var uriQuery = PostData(curToken, addresses[envType][SimplySignAddressTypes.SCSCreateTask]);
			var result = GetResultTask(curToken, uriQuery, true);
			return PerapreCertList(result, onlyActive);
		}

		/// <summary>
		/// Wygenerowanie podpisu
		/// </summary>
		/// <param name="pem">Certyfikat w formacie PEM</param>
		/// <param name="toSign">Dane do podpisu</param>
		/// <param name="cardNo">Numer karty</param>
		/// <param name="cardPin">Number pinu</param>
		/// <param name="config">Konfiguracja</param>
		/// <returns>Podpisany dokument</returns>
		public string Sign(string pem, string toSign, string cardNo, string cardPin, string config = null)
		{
			// Input checks run before any token request or network call, so invalid input fails
			// without contacting the server.
			ValidateOrSetSignParams(pem, toSign);
			ValidateCredentialsParams(cardNo, cardPin);
			if (string.IsNullOrEmpty(config))
			{
				// The generated default config includes the card credentials. A config supplied by
				// the caller is sent as given, and cardNo and cardPin are then only checked, not
				// sent.
				config = GetDefaultConfig(cardNo, cardPin);
			}
			var curToken = GetApiToken();
			return PostSignData(addresses[envType][SimplySignAddressTypes.XadesSignature], curToken, pem, toSign, config);
		}


		/// <summary>
		/// Two-step signing without card credentials. The format endpoint returns data for an
		/// external signer, and the same token is then used to submit the signature value.
		/// </summary>
		public string SignExternal(string pem, string toSign, string config = null)
		{
			ValidateOrSetSignParams(pem, toSign);
			if (string.IsNullOrEmpty(config))
			{
				config = GetDefaultConfig(null, null);
			}
			var curToken = GetApiToken();

			var signValue = PostSignData(addresses[envType][SimplySignAddressTypes.XadesFormat], curToken, pem, toSign, config);
			// TrimStart and TrimEnd remove every leading '[' and trailing ']', so a one-element
			// array reply becomes a bare JSON object.
			signValue = signValue.TrimStart('[').TrimEnd(']');
			// The reply must contain a flat object with one string key and one string value, such
			// as {"k":"v"}. The whole trimmed text, not just the match, is what gets sent on.
			var data = Regex.Match(signValue, "\\{\"[^\"]+\":\"[^\"]+\"\\}");
			if (data.Success)
			{
				return SignatureValue(curToken, signValue);
			}
			else
			{
				throw new HandledException(String.Format("Wystąpił błąd podczas operacji dostarczania pliku do podpisu: serwer zwrócił nieobsługiwany komunikat: '{0}'.", signValue));
			}
		}

		/// <summary>
		/// Pobranie identyfikatora podpisu
		/// </summary>
		public bool GetUserDataFromSign(string toSign, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
		{
			// All out values are cleared first, so a false return from a failed verification
			// leaves them empty, with only errorDesc set by the validator.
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
			var sign = this.Sign(pem, toSign, cardNo, cardPin, config);
			// Whitespace is preserved because signature verification works on the document's exact
			// text, and reformatting it would change that text.
			var signDoc = new XmlDocument { PreserveWhitespace = true };
			signDoc.LoadXml(sign);
			// With withVerifySign false, verification is skipped entirely and the certificate is
			// read from an unchecked signature.
			if (withVerifySign && !Xades.ValidationSign(signDoc, out errorDesc))
			{
				return false;
			}
			X509Certificate2 x = null;
			try
			{
				x = Xades.GetCertFromSignature(signDoc);
			}
			catch (Exception ex)
			{
				throw new HandledException(String.Format("Wystąpił błąd podczas pobierania certyfikatu z podpisanego dokumentu: {0}.", ex.Message));
			}
			if (x != null)
			{
				// The identity fields come from the certificate embedded in the signed document,
				// not from the pem argument passed to Sign.
				SimplySignXAdESService.GetUserData(x.GetRawCertData(), out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo);
			}
			else
			{
				throw new HandledException("Brak certyfikatu w podpisanym dokumencie.");
			}
			return true;
		}

		/// <summary>
		/// Pobranie danych o użytkowniku
		/// </summary>
		/// <param name="certFileRaw"></param>
		/// <param name="serialNumberSubject"></param>
		/// <param name="firstName"></param>
		/// <param name="lastName"></param>
		/// <param name="PESEL"></param>
		/// <param name="dateOfBirth"></param>
		/// <param name="gender"></param>
		/// <param name="validFrom"></param>
		/// <param name="validTo"></param>
		/// <returns></returns>
		public static bool GetUserData(byte[] certFileRaw, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo)
		{
			// Reads identity data from the certificate subject by regex. Each field is set only if
			// its pattern matches, so missing attributes leave null, or a space for gender.
			serialNumber = null;
			serialNumberSubject = null;
			firstName = null;
			lastName = null;
			PESEL = null;
			dateOfBirth = null;
			gender = ' ';
			validFrom = null;
			validTo = null;
			var cert = new X509Certificate2(certFileRaw);
			if (cert == null)
			{
				return false;
			}
			// Validity dates use the DateTime values returned by X509Certificate2, formatted as
			// "yyyy-MM-dd HH:mm:ss".
			validFrom = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
			validTo = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
			serialNumber = cert.SerialNumber;
			try
			{
				// A PESEL is taken only when SERIALNUMBER holds "PESEL:" followed by exactly 11
				// digits. The birth date and gender are filled only if Utils.ParsePESEL returns an
				// object.
				var mPesel = Regex.Match(cert.Subject, @"SERIALNUMBER\s*=\s*PESEL:\s*(\d{11})", RegexOptions.IgnoreCase);
				if (mPesel.Success && mPesel.Groups.Count == 2)
				{
					PESEL = mPesel.Groups[1].Value;
					var pESELData = Utils.ParsePESEL(PESEL);
					if (pESELData != null)
					{
						dateOfBirth = pESELData.DateOfBirth.ToString("yyyy-MM-dd");
						gender = pESELData.Gender;
					}
				}

				// serialNumberSubject keeps the whole SERIALNUMBER value up to the next comma,
				// including any prefix such as "PESEL:".
				var serialNumberMatch = Regex.Match(cert.Subject, @"SERIALNUMBER\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
				if (serialNumberMatch.Success && serialNumberMatch.Groups.Count == 2)
				{
					serialNumberSubject = serialNumberMatch.Groups[1].Value;
				}
				var snMatch = Regex.Match(cert.Subject, @"SN\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
				if (snMatch.Success && snMatch.Groups.Count == 2)
				{
					lastName = snMatch.Groups[1].Value;
				}
				// Case-insensitive, and it matches the first "G=" anywhere in the subject string.
				var gMatch = Regex.Match(cert.Subject, @"G\s*=\s*([^,]+)", RegexOptions.IgnoreCase);
				if (gMatch.Success && gMatch.Groups.Count == 2)
				{
					var firstNameRaw = gMatch.Groups[1].Value;
					if (firstNameRaw.Contains(' '))
					{
						// The last space-separated word is removed. A three-word value keeps its
						// first two words, and a single word is kept whole.
						var splited = firstNameRaw.Split(' ');
						// Odjęcie drugiego imienia
						firstName = String.Join(" ", splited.Take(splited.Count() - 1));
					}
					else
					{
						firstName = firstNameRaw;
					}
				}
			}
			catch (Exception ex)
			{
				// Regex or PESEL parsing errors are rethrown as HandledException with only the
				// original message, not the inner exception.
				throw new HandledException(String.Format("Wystąpił błąd podczas przetwarzania danych z certyfikatu: '{0}'", ex.Message));
			}
			return true;
		}
	}
}
