using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Serwis obsługujący podpis przez bibliotekę narzędzioową (bezpośrednia karta kryptograficzna)
    /// </summary>
    public static class SmartCardService
    {
        #region Constants

        /// <summary>
        /// Shared logger; it is created once from the global configuration when the class is first
        /// used.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Hash size passed to the XAdES signer.
        /// </summary>
        private const int SHA_HASH = 256;
        #endregion

        #region Helpers

        /// <summary>
        /// Picks a certificate from the token. Returns null when the token has none, with errorDesc
        /// possibly set by GetCertificates. Validation messages for rejected certificates are
        /// appended to errorDesc, separated by spaces.
        /// </summary>
        private static PKCSCertInfo ReadCertificate(
           SmartCardTokenService service, bool onlyQualified,
           ref string errorDesc)
        {
            var certs = PKCSProxy.GetCertificates(service, ref errorDesc);
            if (!Utils.AnyLazy(certs))
                return null;

            // sortowanie certyfikatów wg daty najpóźniejszy najpierw
            certs = certs.OrderByDescending(x => x.Certificate.NotBefore).ToList();
            String validationMessage = null;

            // wybór certyfikatu - kwalifikowany (jeśli w opcjach), ważny
            if (onlyQualified || certs.Count > 1)
            {
                foreach (var certInfo in certs)
                {
                    validationMessage = SmartCardXadesHelper.CertificateIsValid(certInfo.Certificate);
                    if (validationMessage == null)
                    {
                        return certInfo;
                    }
                    else
                    {
                        errorDesc += validationMessage + " ";
                    }
                }
            }
            if (onlyQualified)
            {
                errorDesc = "Brak certyfikatów kwalifikowanych. " + errorDesc;
                return null;
            }
            else
            {
                // pierwszy w kolejności, jeżeli nie ma kwalifikowanych
                return certs.First();
            }
        }

        /// <summary>
        /// Podpisywanie dokumentu zawartofeego w mXmlDocSigned wybranym certyfikatem informacja o sukcessie towrzenia podpisu. 
        /// Wysyła również deklarację XML-a
        /// </summary>
        /// <param name="xmlDocSigned">Dokument do podpisu</param>
        /// <param name="tokenPin">Pin do czytania karty</param>
        /// <param name="withVerifySign">Informacja, czy weryfikować</param>
        /// <param name="onlyQualified">Czy przyjmować tylko kwalifikowane certyfikaty</param>
        /// <param name="addXMLDeclaration">Czy dodać deklaratę XML-a</param>
        /// <param name="errorDesc"></param>
        /// <param name="xmlResult"></param>
        /// <param name="cert"></param>
        /// <returns></returns>
        static Boolean ProcessDocument(XmlDocument xmlDocSigned, string tokenPin, bool withVerifySign, bool onlyQualified, bool addXMLDeclaration, out string errorDesc, out String xmlResult, out X509Certificate2 cert)
        {
            errorDesc = null;
            xmlResult = null;
            cert = null;

            using (var service = new SmartCardTokenService())
            {
                service.LoadPkcs11Library();
                var certInfo = ReadCertificate(service, onlyQualified, ref errorDesc);
                if (certInfo == null)
                {
                    return false;
                }

                cert = certInfo.Certificate;

                xmlDocSigned = SmartCardXadesHelper.SignEnveloped(xmlDocSigned, certInfo, tokenPin, service, ref errorDesc, SHA_HASH);
                if (xmlDocSigned == null)
                {
                    return false;
                }

                xmlResult = xmlDocSigned.OuterXml;

                // The declaration is only added to the returned string. Verification below runs on
                // the XmlDocument, which has no declaration.
                if (addXMLDeclaration)
                {
                    xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                    logger.WriteInfo("Dodano deklarację XML");
                }

                // When verification fails, errorDesc comes from ValidationSign and the signed text
                // is discarded.
                if (withVerifySign && !Xades.ValidationSign(xmlDocSigned, out errorDesc))
                {
                    xmlResult = null;
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Podpisanie dokumentu XML
        /// </summary>
        /// <param name="docToSign">Dokument do podpisu</param>
        /// <param name="tokenPin">Pin do karty</param>
        /// <param name="withVerifySign">Informacja, czy weryfikować podpis po podpisie</param>
        /// <param name="onlyQualified">Czy przyjmować tylko kwalifikowany</param>
        /// <param name="returnOnlyDigitialSign">Czy oddać TaskList zawierające podpis, czy oddać sam podpis informacje</param>
        /// <param name="addXMLDeclaration">Czy dodać deklaratę do dokumentu (na początek). Fix dla kilku faktur ze względu na problemy z prettyprinting XML-a</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <param name="xmlResult">Wynik podpisu</param>
        /// <returns></returns>
        public static Boolean SignDoc(String docToSign, String tokenPin, bool withVerifySign, bool onlyQualified, bool returnOnlyDigitialSign, bool addXMLDeclaration, out string errorDesc, out String xmlResult)
        {
            errorDesc = null;
            xmlResult = null;

            try
            {
                var xmlDocSigned = new XmlDocument() { PreserveWhitespace = true };
                xmlDocSigned.LoadXml(docToSign);

                X509Certificate2 cert = null;
                if (!ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, onlyQualified, addXMLDeclaration, out errorDesc, out xmlResult, out cert))
                {
                    return false;
                }

                if (returnOnlyDigitialSign)
                {
                    XmlNode node = xmlDocSigned.SelectSingleNode("//*[local-name()='Signature']");
                    if (node != null)
                    {
                        xmlResult = node.OuterXml;
                        return true;
                    }
                }
                return true;

            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }

        /// <summary>
        /// Podpis XML-a po PÓŁ wskazanym XPath
        /// </summary>
        /// <param name="pathToSource">Plik do podpisu</param>
        /// <param name="pathToTarget">gdzie zapisać podpisany plik</param>
        /// <param name="xpath">Dla jakich pól XML-a dokonać podpisu</param>
        /// <param name="tokenPin">Pin do karty</param>
        /// <param name="withVerifySign">Informacja, czy weryfikować</param>
        /// <param name="onlyQualified">Czy przyjmować tylko kwalifikowane certyfikaty</param>
        /// <param name="addXMLDeclaration">Czy dodać deklaratę XML-a</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static Boolean SignXML(String pathToSource, String pathToTarget, String xpath, string tokenPin, bool withVerifySign, bool onlyQualified, bool addXMLDeclaration, out string errorDesc)
        {
            errorDesc = string.Empty;

            if (string.IsNullOrEmpty(pathToSource) || (!File.Exists(pathToSource)))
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
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }
            try
            {
                String fileContent = null;
                try
                {
                    fileContent = File.ReadAllText(pathToSource);
                }
                catch (Exception e)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + e.ToString();
                    return false;
                }
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(fileContent);
                }
                catch (Exception e)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + e.ToString();
                    return false;
                }
                XmlElement node = doc.SelectSingleNode(xpath) as XmlElement;

                if (node != null)
                {
                    var xmlResult = string.Empty;

                    // Reloading from the element's OuterXml makes that element the root, so the
                    // enveloped signature is placed inside it. The rest of the source file is not
                    // written out.
                    doc.LoadXml(node.OuterXml);

                    X509Certificate2 cert = null;
                    if (!ProcessDocument(doc, tokenPin, withVerifySign, onlyQualified, addXMLDeclaration, out errorDesc, out xmlResult, out cert))
                    {
                        return false;
                    }

                    try
                    {
                        File.WriteAllText(pathToTarget, xmlResult);
                    }
                    catch (Exception e)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + e.ToString();
                        return false;
                    }
                    return true;
                }
                else
                {
                    errorDesc = "Zły XPath";
                }
            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }
        /// <summary>
        /// Podpisywanie elementu w wybranym XPath dokumentu XML
        /// </summary>
        /// <param name="docToSign">Dokument do podpisu</param>
        /// <param name="xpath">Wskazane miejsce w dokumencie do podpisania</param>
        /// <param name="tokenPin">Pin do karty</param>
        /// <param name="withVerifySign">Informacja, czy weryfikować podpis zaraz po podpisie</param>
        /// <param name="onlyQualified">Czy przyjmować tylko kwalifikowany podpis</param>
        /// <param name="addXMLDeclaration">Czy dodać deklaratę (znacznik) XML-a</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <param name="xmlResult">Wynik podpisania dokumentu XML</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static Boolean SignDocXPath(String docToSign, String xpath, string tokenPin, bool withVerifySign, bool onlyQualified, bool addXmlDeclaration, out string errorDesc, out String xmlResult)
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
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }
            try
            {
                var doc = new XmlDocument() { PreserveWhitespace = true };
                doc.LoadXml(docToSign);
                XmlElement node = doc.SelectSingleNode(xpath) as XmlElement;
                if (node != null)
                {
                    // The selected element becomes the whole document before signing, so only that
                    // fragment is returned.
                    doc.LoadXml(node.OuterXml);

                    X509Certificate2 cert = null;
                    if (!ProcessDocument(doc, tokenPin, withVerifySign, onlyQualified, addXmlDeclaration, out errorDesc, out xmlResult, out cert))
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    errorDesc = "Zły XPath.";
                }
            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }


        /// <summary>
        /// Podpisanie oświadczenia wraz z informacją o osobie
        /// </summary>
        /// <param name="docToSign">dokument to podpisania</param>
        /// <param name="onlyQualified">Akceptacja certyfikatu kwalifikowanego</param>
        /// <param name="withVerifySign">Czy weryfikować podpis</param>
        /// <param name="serialNumber">Numer seryjny certyfikatu</param>
        /// <param name="firstName">Dane osoby - imię</param>
        /// <param name="lastName">Dane osoby - nazwisko</param>
        /// <param name="PESEL">Dane osoby - PESEL</param>
        /// <param name="dateOfBirth">Dane osoby - urodzony</param>
        /// <param name="gender">Dane osoby - płeć</param>
        /// <param name="errorDesc">Opis w razie niepowodzenia</param>
        /// <returns>If signed successfully return true, else false</returns>
        public static Boolean GetUserData(String docToSign, bool onlyQualified, Boolean withVerifySign, Boolean showGui, Boolean showCerts, String tokenPin,
            out string serialNumber, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out Char gender, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            String result = null;

            try
            {
                var xmlDocSigned = new XmlDocument() { PreserveWhitespace = true };
                xmlDocSigned.LoadXml(Utils.ToXmlDocumentString(new Oswiadczenie(docToSign), false));

                X509Certificate2 cert = null;
                if (!ProcessDocument(xmlDocSigned, tokenPin, withVerifySign, onlyQualified, true, out errorDesc, out result, out cert))
                {
                    return false;
                }

                logger.WriteInfo("Podpisany dokument: " + Environment.NewLine + result);

                return CertificateHelper.GetSignedDocUserData(cert, ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc);

            }
            catch (SpecialException exc)
            {
                errorDesc = exc.Message;
            }
            catch (Exception e)
            {
                errorDesc = e.ToString();
            }
            return false;
        }
        #endregion

    }
}
