using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using dorleNor.Common.Library.PZReferences.MultiSign;
using dorleNor.Common.Library.PZReferences.SingleSign;
using dorleNor.Common.Library.PZReferences.Verify;
using dorleNor.Common.Library.Xml;
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
	/// <summary>
	/// Implementacja usług web serwisu Profilu Zaufanego
	/// </summary>
	public static class PZService
	{
		private static readonly Logger logger = Logger.GetInstance(Config.Instance);

		private const int MAX_ADDITIONAL_INFO_LEGNTH = 1024;

		/// <summary>
		/// Wrapper do usługi addDocumentToSigning - żądanie podpisania dokumentu przez Profil Zaufany (pojedynczy dokument)
		/// </summary>
		/// <param name="docToSign">Dokument do podpisania</param>
		/// <param name="additionalInfo">Dodatkowa informacja (wyświetlana użytkownikowi przez PZ)</param>
		/// <param name="prodConfig">Czy wykonać na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="successUrl">Adres przekierowania w przypadku sukcesu</param>
		/// <param name="failureUrl">Adres przekierowania w przypadku błędu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <param name="signDocUrl">URL do sprawdzenia czy podpis nadal oczekuje</param>
		/// <returns></returns>
		public static bool SignDoc(string docToSign,
																string additionalInfo,
																bool prodConfig,
																byte[] certRaw,
																string password,
																string successUrl,
																string failureUrl,
																out string errorDesc,
																out string signDocUrl)
		{
			signDocUrl = string.Empty;
			errorDesc = string.Empty;

			try
			{
				additionalInfo = additionalInfo ?? string.Empty;

				if (additionalInfo.Length > MAX_ADDITIONAL_INFO_LEGNTH)
				{
					errorDesc = String.Format("Informacja dodatkowa nie może być dłuższa niż {0} znaki.", MAX_ADDITIONAL_INFO_LEGNTH);
					return false;
				}

				if (Utils.HasValue(successUrl) == false)
				{
					errorDesc = "Pusty adres przekierowania w przypadku sukcesu.";
					return false;
				}

				if (Utils.HasValue(failureUrl) == false)
				{
					errorDesc = "Pusty adres przekierowania w przypadku błędu.";
					return false;
				}

				//Tworzymy obiekt certyfikatu
				var certificate = CertificateHelper.GetCert(certRaw, password, ref errorDesc, true);
				if (certificate == null)
					return false;

				//Tworzymy request
				var request = new AddDocumentToSigningRequest
				{
					additionalInfo = additionalInfo,
					successURL = successUrl,
					failureURL = failureUrl,
					doc = docToSign.ConvertToBase64()
				};

				string soapResult = null;
				try
				{
					//Invoke web service
					soapResult = PZCallerHelper.InvokeService(
						PZUrls.PZUrlDict[prodConfig][PZUrlTypes.Signing], request, certificate);
				}
				catch (SpecialException ex)
				{
					errorDesc = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					errorDesc = ex.ToString();
					return false;
				}

				//Parse result
				var xDocRes = new XmlDocument { PreserveWhitespace = true };
				xDocRes.LoadXml(soapResult);
				var descNode = xDocRes.SelectSingleNode("//addDocumentToSigningReturn");
				if (descNode == null)
				{
					errorDesc = xDocRes.SelectSingleNode("//faultstring").InnerText;
					return false;
				}

				signDocUrl = descNode.InnerText;

				return true;
			}
			catch (Exception ex)
			{
				errorDesc = String.Format("Wystąpił błąd podczas podpisu dokumentu przez Profil Zaufany: {0}", ex);
			}

			return false;
		}

		/// <summary>
		/// Metoda, która podpisuje wycinek dokumentu zgodny z wyrażeniem w XPath
		/// </summary>
		/// <param name="docToSign">Dokument xml, który ma zostać podpisany</param>
		/// <param name="additionalInfo">Dodatkowa informacja (wyświetlana użytkownikowi przez PZ)</param>
		/// <param name="xpath">Wyrażenie xpath określające fragment dokumentu xml do podpisania</param>
		/// <param name="prodConfig">Czy wykonać na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="successUrl">Adres przekierowania w przypadku sukcesu</param>
		/// <param name="failureUrl">Adres przekierowania w przypadku błędu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <param name="signDocUrl">URL do sprawdzenia, czy podpis nadal oczekuje</param>
		/// <returns></returns>
		public static bool SignDocXPath(string docToSign,
																		string additionalInfo,
																		string xpath,
																		bool prodConfig,
																		byte[] certRaw,
																		string password,
																		string successUrl,
																		string failureUrl,
																		out string errorDesc,
																		out string signDocUrl)
		{
			signDocUrl = null;

			try
			{
				// brak xpath'a
				if (Utils.HasValue(xpath) == false)
				{
					errorDesc = "Pusty XPath.";
					return false;
				}

				// sprawdzenie poprawności xpatha
				try
				{
					XPathExpression.Compile(xpath);
				}
				catch (XPathException ex)
				{
					logger.WriteError(String.Format("Błąd parsowania XPath '{0}': {1}", xpath, ex));
					errorDesc = "Niepoprawna składnia XPath: " + xpath;
					return false;
				}

				// sprawdźmy czy jest taka sekcja i wyciągnijmy ja do podpisu
				var doc = new XmlDocument { PreserveWhitespace = true };
				doc.LoadXml(docToSign);
				var xmlNode = doc.SelectSingleNode(xpath);
				if (xmlNode == null)
				{
					errorDesc = "Niepoprawny XPath: " + xpath;
					return false;
				}

				return SignDoc(xmlNode.OuterXml, additionalInfo, prodConfig, certRaw, password, successUrl, failureUrl,
					out errorDesc, out signDocUrl);
			}
			catch (Exception ex)
			{
				errorDesc = String.Format("Wystąpił błąd podczas podpisu przez Profil Zaufany: {0}", ex);
			}
			return false;
		}

		/// <summary>
		/// Wrapper do usługi getSignedDocument - pobranie podpisanego dokumentu z serwera po pomyślnym przejściu całego procesu podpisu (pojedynczy dokument)
		/// </summary>
		/// <param name="signedDocUrl">URL do podpisanego dokumentu</param>
		/// <param name="prodConfig">Czy na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <param name="xmlResult">Podpisany dokument w formacie XML</param>
		/// <returns></returns>
		public static bool GetSignedDoc(string signedDocUrl,
																bool prodConfig,
																byte[] certRaw,
																string password,
																out string errorDesc,
																out string xmlResult)
		{
			errorDesc = xmlResult = String.Empty;

			try
			{
				if (Utils.HasValue(signedDocUrl) == false)
				{
					errorDesc = "Pusty adres url do podpisanego dokumentu.";
					return false;
				}

				//Tworzymy obiekt certyfikatu
				var certificate = CertificateHelper.GetCert(certRaw, password, ref errorDesc, true);
				if (certificate == null)
					return false;

				//Tworzymy request
				var request = new GetSignedDocumentRequest
				{
					id = signedDocUrl
				};

				try
				{
					//Wywyołujemy metodę w usłudze
					var result = PZCallerHelper.InvokeService(
						PZUrls.PZUrlDict[prodConfig][PZUrlTypes.Signing], request, certificate);

					var xDocRes = new XmlDocument { PreserveWhitespace = true };
					xDocRes.LoadXml(result);
					var descNode = xDocRes.SelectSingleNode("//getSignedDocumentReturn");
					if (descNode != null)
					{
						xmlResult = Encoding.UTF8.GetString(Convert.FromBase64String(descNode.InnerText));
					}
					else
					{
						errorDesc = xDocRes.SelectSingleNode("//faultstring").InnerText;
						return false;
					}
				}
				catch (SpecialException ex)
				{
					errorDesc = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					errorDesc = ex.ToString();
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				errorDesc = String.Format(
					"Wystąpił błąd podczas pobierania podpisanego dokumentu przez Profil Zaufany: {0}", ex);
			}

			return false;
		}

		/// <summary>
		/// Wrapper do usługi addDocumentToSigning - żądanie podpisania dokumentu przez Profil Zaufany (metoda obsługuje podpisanie wielu dokumentów jednocześnie)
		/// </summary>
		/// <param name="docsToSign">Tablica dokumentów do podpisania</param>
		/// <param name="additionalInfo">Dodatkowa informacja (wyświetlana użytkownikowi przez PZ)</param>
		/// <param name="prodConfig">Czy na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="successUrl">Adres przekierowania w przypadku sukcesu</param>
		/// <param name="failureUrl">Adres przekierowania w przypadku błędu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <param name="signDocsUrl">URL do sprawdzenia czy podpis nadal oczekuje</param>
		/// <returns></returns>
		public static bool SignDocs(string[] docsToSign,
																string additionalInfo,
																bool prodConfig,
																byte[] certRaw,
																string password,
																string successUrl,
																string failureUrl,
																out string errorDesc,
																out string signDocsUrl)
		{
			errorDesc = signDocsUrl = String.Empty;

			try
			{
				if (docsToSign.AnyLazy() == false)
				{
					errorDesc = "Brak dokumentów do podpisania.";
					return false;
				}

				additionalInfo = additionalInfo ?? String.Empty;

				if (additionalInfo.Length > MAX_ADDITIONAL_INFO_LEGNTH)
				{
					errorDesc = String.Format("Informacja dodatkowa nie może być dłuższa niż {0} znaki.", MAX_ADDITIONAL_INFO_LEGNTH);
					return false;
				}

				if (Utils.HasValue(successUrl) == false)
				{
					errorDesc = "Pusty adres przekierowania w przypadku sukcesu.";
					return false;
				}

				if (Utils.HasValue(failureUrl) == false)
				{
					errorDesc = "Pusty adres przekierowania w przypadku błędu.";
					return false;
				}

				//Tworzymy obiekt certyfikatu
				var certificate = CertificateHelper.GetCert(certRaw, password, ref errorDesc, true);
				if (certificate == null)
					return false;

				//Tworzymy request
				var initRequest = new InitRequest
				{
					successUrl = successUrl,
					failureUrl = failureUrl,
					requestInfo = additionalInfo,
					authSubject = String.Empty,
					extra = String.Empty,
				};

				var soapInitResult = String.Empty;

				try
				{
					//Invoke web service
					soapInitResult = PZCallerHelper.InvokeService(PZUrls.PZUrlDict[prodConfig][PZUrlTypes.MultiSign], initRequest, certificate);
				}
				catch (SpecialException ex)
				{
					errorDesc = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					errorDesc = ex.ToString();
					return false;
				}

				//Parse result
				var xDocRes = new XmlDocument { PreserveWhitespace = true };
				xDocRes.LoadXml(soapInitResult);
				var descNode = xDocRes.SelectSingleNode("//initRequestReturn");
				if (descNode == null)
				{
					errorDesc = xDocRes.SelectSingleNode("//faultstring").InnerText;
					return false;
				}

				signDocsUrl = descNode.InnerText;

				//Dodajemy dokumenty do podpisu
				for (int currDoc = 0; currDoc < docsToSign.Length; currDoc++)
				{
					var request = new AddDocumentToRequest
					{
						requestUrl = signDocsUrl,
						documentInfo = String.Empty,		//Informacja widoczna dla użytownika (np. tutuł dokumentu)
						requestWideId = currDoc + 1,
						unsignedContent = docsToSign[currDoc].ConvertToBase64(),
						attachments = new dorleNor.Common.Library.PZ.Multisign.AttachmentDto[0],
						authSubject = String.Empty,
						extra = String.Empty,
					};

					try
					{
						//Invoke web service
						PZCallerHelper.InvokeService(
							PZUrls.PZUrlDict[prodConfig][PZUrlTypes.MultiSign], request, certificate);
					}
					catch (SpecialException ex)
					{
						errorDesc = ex.Message;
						return false;
					}
					catch (Exception ex)
					{
						errorDesc = ex.ToString();
						return false;
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				errorDesc = String.Format("Wystąpił błąd podczas podpisu dokumentów przez Profil Zaufany: {0}", ex);
			}

			return false;
		}


		/// <summary>
		/// Wrapper do usługi getSignedDocument - pobranie podpisanych dokumentów z serwera po pomyślnym przejściu całego procesu podpisu (metoda obsługuje pobranie wielu dokumentów jednocześnie)
		/// </summary>
		/// <param name="signedDocUrl">URL do podpisanych dokumentów</param>
		/// <param name="signedDocsCount">Ilość podpisanych dokumentów</param>
		/// <param name="prodConfig">Czy na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <param name="xmlsResult">Podpisane dokumenty</param>
		/// <returns></returns>
		public static bool GetSignedDocs(string signedDocUrl,
																int signedDocsCount,
																bool prodConfig,
																byte[] certRaw,
																string password,
																out string errorDesc,
																out string[] xmlsResult)
		{
			errorDesc = String.Empty;
			xmlsResult = new string[] { };
			var signedDocs = new List<string>(signedDocsCount);

			try
			{
				if (Utils.HasValue(signedDocUrl, false) == false)
				{
					errorDesc = "Pusty adres url do podpisanego dokumentu.";
					return false;
				}

				//Tworzymy obiekt certyfikatu
				var certificate = CertificateHelper.GetCert(certRaw, password, ref errorDesc, true);
				if (certificate == null)
					return false;

				//Tworzymy request
				for (var i = 1; i <= signedDocsCount; i++)
				{
					var request = new GetSignedDocument
					{
						requestUrl = signedDocUrl,
						requestWideId = i,
						authSubject = String.Empty,
						extra = String.Empty,
					};

					try
					{
						//Wywyołujemy metodę w usłudze
						var result = PZCallerHelper.InvokeService(
							PZUrls.PZUrlDict[prodConfig][PZUrlTypes.MultiSign], request, certificate);

						var xDocRes = new XmlDocument { PreserveWhitespace = true };
						xDocRes.LoadXml(result);
						var descNode = xDocRes.SelectSingleNode("//getSignedDocumentReturn");
						if (descNode != null)
						{
							signedDocs.Add(Encoding.UTF8.GetString(Convert.FromBase64String(descNode.InnerText)));
							continue;
						}

						errorDesc = xDocRes.SelectSingleNode("//faultstring").InnerText;
						return false;
					}
					catch (SpecialException ex)
					{
						errorDesc = ex.Message;
						return false;
					}
					catch (Exception ex)
					{
						errorDesc = ex.ToString();
						return false;
					}
				}

				xmlsResult = signedDocs.ToArray();

				return true;
			}
			catch (Exception ex)
			{
				errorDesc = String.Format(
					"Wystąpił błąd podczas pobierania podpisanych dokumentów przez Profil Zaufany: {0}", ex);
			}

			return false;
		}


		/// <summary>
		/// Wrapper do usługi verifySignedDocument - sprawdza czy dokument podpisany profilem zaufanym jest prawidłowo podpisany
		/// </summary>
		/// <param name="xmlToCheck">Sprawdzany dokument</param>
		/// <param name="prodConfig">Czy na produkcji</param>
		/// <param name="certRaw">Certyfikat w formacie raw</param>
		/// <param name="password">Hasło do certyfikatu</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <returns></returns>
		public static bool Verify(String xmlToCheck,
															bool prodConfig,
															byte[] certRaw,
															string password,
															out string errorDesc)
		{
			errorDesc = String.Empty;

			if (Utils.HasValue(xmlToCheck) == false)
			{
				errorDesc = "Pusty dokument do weryfikacji podpisu.";
				return false;
			}

			//Tworzymy obiekt certyfikatu
			var certificate = CertificateHelper.GetCert(certRaw, password, ref errorDesc, true);
			if (certificate == null)
				return false;

			try
			{
				//Tworzymy request
				var request = new VerifySignedDocumentRequest
				{
					document = xmlToCheck.ConvertToBase64()
				};

				string soapResult = null;

				try
				{
					//Invoke web service
					soapResult = PZCallerHelper.InvokeService(
						PZUrls.PZUrlDict[prodConfig][PZUrlTypes.Signing], request, certificate);
				}
				catch (SpecialException ex)
				{
					errorDesc = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					errorDesc = ex.ToString();
					return false;
				}

				//Parse result
				var xDocRes = new XmlDocument { PreserveWhitespace = true };
				xDocRes.LoadXml(soapResult);

				var installedXPops = xDocRes.SelectSingleNode("//verifySignedDocumentReturn");
				if (installedXPops == null)
				{
					errorDesc = xDocRes.SelectSingleNode("//faultstring").InnerText;
					return false;
				}

				xDocRes.LoadXml(installedXPops.InnerText);

				return Boolean.Parse(xDocRes.SelectSingleNode("//ValidSignature").InnerText);
			}
			catch (Exception ex)
			{
				errorDesc = ex.ToString();
			}

			return false;
		}

		/// <summary>
		/// Pobieranie danych użytkownika z podpisanego dokumentu Profilem Zaufanym
		/// </summary>
		/// <param name="signedDoc">Podpisany dokument</param>
		/// <param name="login">Login użytkownika</param>
		/// <param name="firstName">Imię użytkownika</param>
		/// <param name="lastName">Nazwisko użytkownika</param>
		/// <param name="PESEL">PESEL użytkownika</param>
		/// <param name="dateOfBirth">Data urodzenia</param>
		/// <param name="gender">Płeć</param>
		/// <param name="errorDesc">Opcjonalny opis błędu</param>
		/// <returns></returns>
		public static bool GetUserData(string signedDoc,
																	out string login,
																	out string firstName,
																	out string lastName,
																	out string PESEL,
																	out string dateOfBirth,
																	out char gender,
																	out string errorDesc)
		{
			errorDesc = null;
			login = null;
			firstName = null;
			lastName = null;
			PESEL = null;
			dateOfBirth = null;
			gender = ' ';

			try
			{
				if (Utils.HasValue(signedDoc) == false)
				{
					errorDesc = "Pusty dokument do pobrania danych osobowych";
					return false;
				}

				var doc = new XmlDocument { PreserveWhitespace = true };
				doc.LoadXml(signedDoc);

				if (Xades.IsSignatureExists(doc) == false)
				{
					errorDesc = "Niepodpisany dokument do pobrania danych osobowych";
					return false;
				}

				var nsmgr = new XmlNamespaceManager(doc.NameTable);
				nsmgr.AddNamespace("ppZP", "http://crd.gov.pl/xml/schematy/ppzp/");

				var userData = Utils.Deserialize<EpuapUserData>(doc.SelectSingleNode("//ppZP:DaneZPOsobyFizycznej", nsmgr).ToXmlDocumentString());
				login = userData.Login;
				firstName = userData.Name;
				lastName = userData.Surname;
				PESEL = userData.PESEL;

				var data = Utils.ParsePESEL(PESEL);
				if (data != null)
				{
					dateOfBirth = data.DateOfBirth.ToString("yyyy-MM-dd");
					gender = data.Gender;
				}
				return true;
			}
			catch (Exception ex)
			{
				errorDesc = ex.ToString();
			}

			return false;
		}
	}
}
