using dorleNor.Common.Library.XadesService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

namespace dorleNor.Common.Library
{
    public static class EDowodService
    {
        private const Int32 SHA_HASH = 256;

        static Logger logger = Logger.GetInstance(Config.Instance);

        #region Private methods
        #region ReadCertificate
        /// <summary>
        /// Pobieranie certyfikatu z urządzenia
        /// </summary>
        /// <param name="service">Serwis urządzenia</param>
        /// <param name="errorDesc">(Zwracany parametr) Opis błędu, gdy wystąpi</param>
        private static PKCSCertInfo ReadCertificate(PKCSTokenService service, ref String errorDesc)
        {
            // pobieranie certyfikatu
            List<PKCSCertInfo> certChain = PKCSProxy.GetCertificates(service, ref errorDesc);

            if (certChain.AnyLazy())
            {
                // sortowanie - wybieranie certyfikatu z najbardziej póżną datą
                certChain = certChain.OrderByDescending(x => x.Certificate.NotBefore).ToList();

                return certChain.First();
            }
            else
                return null;
        }
        #endregion ReadCertificate

        #region ProcessDocument
        /// <summary>
        /// Wykonuje kolejno sekwencję: otwiarcie sesji, zalogowanie, podpisanie dokumentu, wylogowanie, zamknięcie sesji.
        /// P13 - Implementacja podpisu na platformie .NET
        /// </summary>
        /// <param name="xmlDocSigned">Dokument do podpisu</param>
        /// <param name="tokenPin">Token pin</param>
        /// <param name="errorDesc">(Zwracany parametr) Opis błędu, gdy wystąpi</param>
        /// <param name="xmlResult">(Zwracany parametr) Wygenerowany XML podpisane dokumentu</param>
        /// <param name="deviceName">Nazwa czytnika e-dowodów (pusta lub nieznaleziona - token wyszukiwany po etykiecie)</param>
        private static bool ProcessDocument(XmlDocument xmlDocSigned, String tokenPin, Boolean withVerifySign, String driverPath, Boolean addXMLDeclaration, 
            String deviceName, out String errorDesc, out String xmlResult, out X509Certificate2 cert)
        {
            errorDesc = null;
            xmlResult = null;
            cert = null;

            using (EDowodTokenService dowodWrapper = new EDowodTokenService(driverPath))
            {
                dowodWrapper.LoadPkcs11Library(deviceName);

                // załadowanie certyfikatu
                PKCSCertInfo certInfo = ReadCertificate(dowodWrapper, ref errorDesc);

                if (certInfo == null)
                    return false;

                cert = certInfo.Certificate;

                // załadowanie deskryptorów potrzebnych do podpisu
                SignatureDescriptionsManager.LoadSignatureDescriptors();

                xmlDocSigned = EDowodXadesHelper.SignEnveloped(xmlDocSigned, certInfo, tokenPin, dowodWrapper, ref errorDesc, SHA_HASH);

                if (xmlDocSigned == null)
                    return false;
                else
                {
                    xmlResult = xmlDocSigned.OuterXml;

                    if (addXMLDeclaration)
                    {
                        xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                        logger.WriteInfo("Dodano deklarację XML");
                    }

                    if (withVerifySign)
                    {
                        if (!Xades.ValidationSign(xmlDocSigned, out errorDesc, true))
                        {
                            xmlResult = null;
                            return false;
                        }
                    }

                    return true;
                }
            }
        }
        #endregion ProcessDocument
        #endregion Private methods

        #region Public methods
        /// <summary>
        /// Metoda podpisuje dokument xades-enveloped wykorzystując standard XAdES-BES certyfikatem z E-Dowodu.
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="tokenPin">E-PIN do eToken'a</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu.</param>
        /// <param name="returnOnlyDigitialSign">Czy zwrócić tylko element podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="addXMLDeclaration">Czy dodać deklarację XML (odrzucane dla parametru returnOnlyDigitialSign)</param>
        /// <param name="deviceName">Nazwa czytnika e-dowodów (pusta lub nieznaleziona - token wyszukiwany po etykiecie)</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        public static Boolean SignDoc(String docToSign, String tokenPin, Boolean withVerifySign, Boolean returnOnlyDigitialSign, String driverPath, 
            Boolean addXMLDeclaration, String deviceName, out String errorDesc, out String xmlResult)
        {
            errorDesc = null;
            xmlResult = null;
            
            try
            {
                // wczytanie dokumentu
                XmlDocument xmlDocSigned = new XmlDocument();
                xmlDocSigned.PreserveWhitespace = true;
                xmlDocSigned.LoadXml(docToSign);

                // przetwarzanie dokumentu
                if (!ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, driverPath, addXMLDeclaration, deviceName, out errorDesc, out xmlResult, out X509Certificate2 cert))
                    return false;

                // sprawdzenie, czy zwrócić tylko podpis
                if (returnOnlyDigitialSign)
                {
                    XmlNode nodeSignature = xmlDocSigned.SelectSingleNode("//*[local-name()='Signature']");

                    if (nodeSignature != null)
                    {
                        xmlResult = nodeSignature.OuterXml;
                        return true;
                    }
                }

                return true;
            }
            catch (SpecialException ex)
            {
                errorDesc = ex.Message;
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
        /// <param name="deviceName">Nazwa czytnika e-dowodów (pusta lub nieznaleziona - token wyszukiwany po etykiecie)</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu i zapisu pliku
        /// false - w przypadku błędu, patrz errorDesc
        /// </returns>
        public static Boolean SignXML(String pathToSource, String pathToTarget, String xpath, String tokenPin, Boolean withVerifySign, String driverPath, Boolean addXMLDeclaration, String deviceName, out String errorDesc)
        {
            errorDesc = string.Empty;

            if (String.IsNullOrEmpty(pathToSource) || !File.Exists(pathToSource))
            {
                errorDesc = "Nieprawidłowa ścieżka do pliku XML do podpisu.";
                return false;
            }

            if (String.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }

            try
            {
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                String xml = null;
                try
                {
                    xml = File.ReadAllText(pathToSource);
                }
                catch (Exception ex)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + ex.ToString();
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(xml);
                }
                catch (Exception ex)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + ex.ToString();
                    return false;
                }

                var el = doc.SelectSingleNode(xpath) as XmlElement;
                if (el != null)
                {
                    String outputXml = String.Empty;
                    doc.LoadXml(el.OuterXml);

                    if (!ProcessDocument(doc, tokenPin, withVerifySign, driverPath, addXMLDeclaration, deviceName, out errorDesc, out outputXml, out X509Certificate2 cert))
                        return false;

                    try
                    {
                        File.WriteAllText(pathToTarget, outputXml);
                    }
                    catch (Exception ex)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + ex.ToString();
                        return false;
                    }

                    return true;
                }
                else
                    errorDesc = "Zły XPath";
            }
            catch (SpecialException ex)
            {
                errorDesc = ex.Message;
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
        /// <param name="deviceName">Nazwa czytnika e-dowodów (pusta lub nieznaleziona - token wyszukiwany po etykiecie)</param>
        /// <param name="errorDesc">(zwracany parametr) Opis wyjątku, gdy wystąpi</param>
        /// <param name="xmlResult">(zwracany parametr) Wynik w postaci ciągu znaków (w formacie XML), gdy operacja zakończy się powodzeniem</param>
        /// <returns>
        /// true - w przypadku powodzenia podpisu
        /// false - w przypadku błędu podpisu, patrz errorDesc
        /// </returns>
        public static Boolean SignDocXPath(String docToSign, String xpath, String tokenPin, Boolean withVerifySign, String driverPath, 
            Boolean addXmlDeclaration, String deviceName, out String errorDesc, out String xmlResult)
        {
            xmlResult = String.Empty;
            errorDesc = String.Empty;

            if (String.IsNullOrEmpty(xpath))
            {
                errorDesc = "Pusty XPath.";
                return false;
            }

            try
            {
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                XmlDocument xmlDocSigned = new XmlDocument();
                xmlDocSigned.PreserveWhitespace = true;
                xmlDocSigned.LoadXml(docToSign);

                var el = xmlDocSigned.SelectSingleNode(xpath) as XmlElement;
                if (el != null)
                {
                    xmlDocSigned.LoadXml(el.OuterXml);

                    return ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, driverPath, addXmlDeclaration, deviceName, out errorDesc, out xmlResult, out X509Certificate2 cert);
                }
                else
                    errorDesc = "Zły XPath.";
            }
            catch (SpecialException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }
            return false;
        }
        #endregion Public methods

        #region WebAPI
        /// <summary>
        /// Metoda podpisuje podany dokument certyfikatem z E-Dowodu i odczytuje dane użytkownika z certyfikatu
        /// </summary>
        /// <param name="docToSign">Dokument do podpisania</param>
        /// <param name="withVerifySign">W przypadku ustawienia na tak, po złożeniu podpisu, jest przeprowadzane sprawdzenie poprawności podpisu</param>
        /// <param name="driverPath">Biblioteka DLL sterownika E-Dowodu (np. 'eTokenPKCS11.dll')</param>
        /// <param name="deviceName">Nazwa czytnika e-dowodów (pusta lub nieznaleziona - token wyszukiwany po etykiecie)</param>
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
        public static Boolean GetUserData(String docToSign, Boolean withVerifySign, String driverPath, String tokenPin, String deviceName,
            out String serialNumber, out String firstName, out String lastName, out String PESEL, out String dateOfBirth, out Char gender, out String errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            String asString = null;

            try
            {
                // załadowanie danych i podpisanie dokumentu
                XmlDocument xmlDocSigned = new XmlDocument();
                xmlDocSigned.PreserveWhitespace = true;
                xmlDocSigned.LoadXml(new Oswiadczenie(docToSign).ToXmlDocumentString());

                if (!ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, driverPath, true, deviceName, out errorDesc, out asString, out X509Certificate2 cert))
                    return false;

                logger.WriteInfo("Podpisany dokument: " + Environment.NewLine + asString);

                if (!CertificateHelper.GetSignedDocUserData(cert, ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc))
                {
                    return false;
                }
                return true;

            }
            catch (SpecialException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }
        #endregion WebAPI
    }
}
