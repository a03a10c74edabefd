using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

namespace dorleNor.Common.Library
{
    public static class EDowodService
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        private const int SHA_HASH = 256;

        /// <summary>
        /// Pobieranie certyfikatu z urządzenia
        /// </summary>
        /// <param name="service">Serwis urządzenia</param>
        /// <param name="errorDesc">(Zwracany parametr) Opis błędu, gdy wystąpi</param>
        private static PKCSCertInfo ReadCertificate(PKCSTokenService service, ref string errorDesc)
        {
            var certificates = PKCSProxy.GetCertificates(service, ref errorDesc);
            if (!certificates.AnyLazy())
            {
                return null;
            }

            certificates = certificates.OrderByDescending(x => x.Certificate.NotBefore).ToList();
            var cert = certificates.First();

            return cert;
        }

        /// <summary>
        /// Wykonuje kolejno sekwencję: otwiarcie sesji, zalogowanie, podpisanie dokumentu, wylogowanie, zamknięcie sesji.
        /// P13 - Implementacja podpisu na platformie .NET
        /// </summary>
        /// <param name="xmlDocSigned">Dokument do podpisu</param>
        /// <param name="tokenPin">Token pin</param>
        /// <param name="errorDesc">(Zwracany parametr) Opis błędu, gdy wystąpi</param>
        /// <param name="xmlResult">(Zwracany parametr) Wygenerowany XML podpisane dokumentu</param>
        private static bool ProcessDocument(XmlDocument xmlDocSigned, string tokenPin, bool withVerifySign, string driverPath, bool addXMLDeclaration, out string errorDesc, out string xmlResult, out X509Certificate2 cert)
        {
            errorDesc = null;
            xmlResult = null;
            cert = null;



            using (EDowodTokenService tokenService = new EDowodTokenService(driverPath))
            {
                tokenService.LoadPkcs11Library();

                // download certificate from token and find correct key on it
                var pkcsCert = ReadCertificate(tokenService, ref errorDesc);
                if (pkcsCert == null)
                {
                    return false;
                }
                cert = pkcsCert.Certificate;
                SignatureDescriptionsManager.LoadSignatureDescriptors();
                xmlDocSigned = EDowodXadesHelper.SignEnveloped(xmlDocSigned, pkcsCert, tokenPin, tokenService, ref errorDesc, SHA_HASH);
                if (xmlDocSigned == null)
                {
                    return false;
                }

                xmlResult = xmlDocSigned.OuterXml;
                if (addXMLDeclaration)
                {
                    xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                    logger.WriteInfo("Dodano deklarację XML");
                }

                if (withVerifySign && !Xades.ValidationSign(xmlDocSigned, out errorDesc))
                {
                    xmlResult = null;
                    return false;
                }

                return true;
            }
        }

        #region P13_EDOWOD

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="tokenPin">E-PIN do eToken'a</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="returnOnlyDigitialSign">Czy zwrócić tylko element podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="addXMLDeclaration">Czy dodać deklarację XML (odrzucane dla parametru returnOnlyDigitialSign)</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        public static bool SignDoc(string docToSign, string tokenPin, bool withVerifySign, bool returnOnlyDigitialSign, string driverPath, bool addXMLDeclaration, out string errorDesc, out string xmlResult)
        {
            errorDesc = null;
            xmlResult = null;

            try
            {
                XmlDocument xmlDocSigned = new XmlDocument { PreserveWhitespace = true };
                xmlDocSigned.LoadXml(docToSign);
                if (!ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, driverPath, addXMLDeclaration, out errorDesc, out xmlResult, out X509Certificate2 cert))
                {
                    return false;
                }

                if (returnOnlyDigitialSign)
                {
                    var signNode = xmlDocSigned.SelectSingleNode("//*[local-name()='Signature']");
                    if (signNode != null)
                    {
                        xmlResult = signNode.OuterXml;
                        return true;
                    }
                }

                return true;
            }
            catch (SpecialException se)
            {
                errorDesc = se.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// Znacznik zamieszczony w dokumencie, zaznaczony wyrażeniem xpath, zostanie podpisany.
        /// </summary>
        /// <param name="pathToSource">Ścieżka do dokumentu do podpisania</param>
        /// <param name="pathToTarget">Ścieżka do pliku wynikowego</param>
        /// <param name="xpath">xpath wskazujący fragment dokumentu do podpisu (wyrażenie w języku XPath, np /Oswiadczenie/SekcjaC/Podpis)</param>
        /// <param name="tokenPin">E-PIN do eToken'a</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="addXMLDeclaration">Czy dodać deklarację XML</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu i zapisu pliku
        /// false - w przypadku błędu, patrz errorDesc
        /// </returns>
        public static bool SignXML(string pathToSource, string pathToTarget, string xpath, string tokenPin, bool withVerifySign, string driverPath, bool addXMLDeclaration, out string errorDesc)
        {
            errorDesc = string.Empty;

            if (string.IsNullOrEmpty(pathToSource) || !File.Exists(pathToSource))
            {
                errorDesc = "Nieprawidłowa ścieżka do pliku XML do podpisu.";
                return false;
            }

            if (string.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }

            try
            {
                XPathExpression.Compile(xpath);
            }
            catch (XPathException) // It might be ArgumentNullException, ArgumentException
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                // read file content
                string contentToSign = null;
                try
                {
                    contentToSign = File.ReadAllText(pathToSource);
                }
                catch (Exception ex)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + ex.ToString();
                    return false;
                }

                // deserialize
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(contentToSign);
                }
                catch (Exception ex)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + ex.ToString();
                    return false;
                }

                // xpath
                var xpathNodeToSign = xmlDoc.SelectSingleNode(xpath) as XmlElement;
                if (xpathNodeToSign != null)
                {
                    string resultXml = string.Empty;
                    xmlDoc.LoadXml(xpathNodeToSign.OuterXml);
                    if (!ProcessDocument(xmlDoc, tokenPin, withVerifySign, driverPath, addXMLDeclaration, out errorDesc, out resultXml, out X509Certificate2 cert))
                    {
                        return false;
                    }
                    try
                    {
                        File.WriteAllText(pathToTarget, resultXml);
                    }
                    catch (Exception ex)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + ex.ToString();
                        return false;
                    }

                    return true;
                }
                errorDesc = "Zły XPath";
            }
            catch (SpecialException se)
            {
                errorDesc = se.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// Znacznik zamieszczony w dokumencie, zaznaczony wyrażeniem xpath, zostanie podpisany.
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="xpath">xpath wskazujący fragment dokumentu do podpisu (wyrażenie w języku XPath, np /Oswiadczenie/SekcjaC/Podpis)</param>
        /// <param name="tokenPin">E-PIN do eToken'a</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="addXmlDeclaration">Czy dodać deklarację XML</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        public static bool SignDocXPath(string docToSign, string xpath, string tokenPin, bool withVerifySign, string driverPath, bool addXmlDeclaration, out string errorDesc, out string xmlResult)
        {
            xmlResult = string.Empty;
            errorDesc = string.Empty;

            if (string.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }

            try
            {
                XPathExpression.Compile(xpath);
            }
            catch (XPathException) // It might be ArgumentNullException, ArgumentException
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                XmlDocument xmlDocSigned = new XmlDocument { PreserveWhitespace = true };
                xmlDocSigned.LoadXml(docToSign);

                // xpath
                var xpathNodeToSign = xmlDocSigned.SelectSingleNode(xpath) as XmlElement;
                if (xpathNodeToSign != null)
                {
                    xmlDocSigned.LoadXml(xpathNodeToSign.OuterXml);
                    return ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, driverPath, addXmlDeclaration, out errorDesc, out xmlResult, out X509Certificate2 cert);
                }
                errorDesc = "Zły XPath.";
            }
            catch (SpecialException se)
            {
                errorDesc = se.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        /// <summary>
        /// Metoda podpisuje podany dokument certyfikatem z E-Dowodu i odczytuje dane użytkownika z certyfikatu
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="tokenPin">E-PIN do eToken'a</param>
        /// <param name="serialNumber">Numer seryjny użytkownika</param>
        /// <param name="firstName">Imię użytkownika</param>
        /// <param name="lastName">Nazwisko użytkownika</param>
        /// <param name="PESEL">PESEL użytkownika</param>
        /// <param name="dateOfBirth">Data urodzenia użytkownika</param>
        /// <param name="gender">Płeć użytkownika</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <returns>
        /// true - w przypadku powodzenia odczytu danych
        /// false - w przypadku błędu, patrz errorDesc
        /// </returns>
        public static bool GetUserData(string docToSign, bool withVerifySign, string driverPath, string tokenPin, out string serialNumber, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            string docToSignXmlResult = null;

            try
            {
                XmlDocument docXmlDoc = new XmlDocument { PreserveWhitespace = true };
                docXmlDoc.LoadXml(new Oswiadczenie(docToSign).ToXmlDocumentString(false));
                if (!ProcessDocument(docXmlDoc, tokenPin, withVerifySign, driverPath, true, out errorDesc, out docToSignXmlResult, out X509Certificate2 cert))
                {
                    return false;
                }
                logger.WriteInfo("Podpisany dokument: " + Environment.NewLine + docToSignXmlResult);
                return CertificateHelper.GetSignedDocUserData(cert, ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc);
            }
            catch (SpecialException se)
            {
                errorDesc = se.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        #endregion P13_EDOWOD
    }
}
