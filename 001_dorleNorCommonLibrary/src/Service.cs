/*
 * Signs XML with a certificate read from raw bytes and a password, either the whole text given or
 * one element chosen by XPath from a string or a file. It also checks for an existing signature,
 * prepends an XML declaration and reads certificate details. Each signing path first reads the
 * certificate through CertificateHelper and stops with false if that fails. It then parses the
 * XML, passes the document to Xades.SignEnveloped and serializes the document that comes back. The
 * XPath variants reload the document from the selected element's markup before signing, so only
 * that element and its subtree are signed and returned. The signing methods report failure as a
 * false result together with an errorDesc text.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Holds no per-call state; the logger is the only shared member, so the methods can be called
    /// independently and in any order.
    /// </summary>
    public static class Service
    {
        #region Zmienne prywatne

        /// <summary>
        /// Created once when the class is first used and shared by all calls; it is used only to
        /// record that a declaration was added to signed output.
        /// </summary>
        static readonly Logger logger = Logger.GetInstance(Config.Instance);

        #endregion Zmienne prywatne

        /// <summary>
        /// Certyfikat z kluczem prywatnym (PKCS#12) do podpisu; null i opis błędu w errorDesc, gdy się nie uda.
        /// </summary>
        public static X509Certificate2 ReadCertificate(byte[] certFileRaw, string password, ref string errorDesc)
        {
            return CertificateHelper.ReadCertificate(certFileRaw, password, ref errorDesc, true, true, 1);
        }

        /// <summary>
        /// Certyfikat podany w Base64; withPrivateKey wymaga klucza prywatnego (np. dla certyfikatu klienta TLS).
        /// </summary>
        public static X509Certificate2 ReadCertificate(string certBase64, string password, ref string errorDesc, bool withPrivateKey = true)
        {
            return CertificateHelper.ReadCertificate(certBase64, password, ref errorDesc, true, withPrivateKey, 1);
        }

        /// <summary>
        /// Metoda sprawdzająca czy dokument jest podpisany
        /// </summary>
        public static bool IsSignatureExists(string docString)
        {
            // Any failure, including null or malformed input, is caught and reported as false, so
            // a caller cannot tell unsigned text from unparseable text.
            try
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(docString);
                return Xades.IsSignatureExists(doc);
            }
            catch { return false; }
        }

        /// <summary>
        /// Metoda dodająca deklarację XML do pliku XML
        /// </summary>
        public static string AddXmlDeclaration(string xml)
        {
            // A declaration counts as present only when the text starts with this double-quoted
            // version 1.0 prefix; the encoding it names is not inspected.
            string xmlDecl = @"<?xml version=""1.0""";
            // Null and empty input are returned unchanged. Example: "<a/>" becomes the UTF-8
            // declaration followed by "<a/>", while text already starting with the prefix is left
            // as is.
            if (!string.IsNullOrEmpty(xml) && !xml.StartsWith(xmlDecl))
            {
                xml = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + xml;
            }
            return xml;
        }

        /// <summary>
        /// Metoda zwraca informacje o certyfikacie
        /// </summary>
        /// <param name="certFileRaw">Certyfikat w formie binarnej</param>
        /// <param name="password">Hasło do certyfikatu</param>
        /// <param name="thumbprint">Odciski palca</param>
        /// <param name="serialNumber">Numer seryjny</param>
        /// <param name="subject">Podmiot</param>
        /// <param name="issuer">Wystawca</param>
        /// <param name="validFrom">Data wystawienia</param>
        /// <param name="validTo">Data ważności</param>
        /// <param name="errorDesc">Opis błędu</param>
        /// <returns>Czy się udało</returns>
        public static bool GetCertData(
                            byte[] certFileRaw,
                            string password,
                            out string thumbprint,
                            out string serialNumber,
                            out string subject,
                            out string issuer,
                            out string validFrom,
                            out string validTo,
                            out string accountId,
                            out string licenceId,
                            out string errorDesc)
        {
            // Every output starts as null, so on any failure the caller gets nulls rather than
            // partial data, with the reason only in errorDesc.
            thumbprint = null;
            serialNumber = null;
            subject = null;
            issuer = null;
            validFrom = null;
            validTo = null;
            accountId = null;
            licenceId = null;
            errorDesc = null;

            // A null certificate ends the call with false; errorDesc is passed by ref so the
            // helper can fill it in.
            X509Certificate2 certCom = CertificateHelper.ReadCertificate(certFileRaw, password, ref errorDesc, true, false, 1);
            if (certCom == null)
            {
                return false;
            }

            // The tuple is deconstructed only after GetCertBaseData returns, so if it throws, none
            // of the outputs is assigned and the catch turns the exception message into errorDesc.
            try
            {
                (thumbprint, serialNumber, subject, issuer,
                    validFrom, validTo, accountId, licenceId) = CertificateHelper.GetCertBaseData(certCom);
                return true;
            }
            catch (Exception ecx)
            {
                errorDesc = string.Format("Wystąpił błąd podczas odczytywania danych z certyfikatu: '{0}'.",ecx.Message);
            }
            return false;
        }


        /// <param name="certFileRaw">Certyfikat w formie binarnej</param>
        /// <param name="password">Hasło do certyfikatu</param>
        /// <param name="withVerifySign">Czy po wygenerowaniu podpisu ma być sprawdzany (true) czy nie (false)</param>
        /// <param name="returnOnlyDigitialSign">Jeżeli true, to mZwracany jest tylko blok podpisu (mdefiniowany w XMLDSig), w przeciwnym wypadku mzwracany jest cały dokument</param>
        /// <param name="shaHash">Funkcja skrótu</param>
        /// <param name="addXMLDeclaration">Czy na wyjściu ma być uwzględniona deklaracja XML</param>
        /// <param name="errorDesc">Opis błędu</param>
        /// <param name="xmlResult">Dokument podpisany</param>
        /// <returns>Status powodzenia</returns>
        public static bool SignDoc(
                    string docToSign,
                    byte[] certFileRaw,
                    string password,
                    bool withVerifySign,
                    bool returnOnlyDigitialSign,
                    int shaHash,
                    bool addXMLDeclaration,
                    out string errorDesc,
                    out string xmlResult)
        {
            // Both outputs are cleared up front so that every early return leaves them defined.
            errorDesc = null; xmlResult = null;
            try
            {
                // The certificate is read before any XML parsing, so a bad password or certificate
                // fails without touching the document; shaHash goes to both the reader and the
                // signer.
                X509Certificate2 cert = CertificateHelper.ReadCertificate(certFileRaw, password, ref errorDesc, true, true, shaHash);
                if (cert == null)
                {
                    return false;
                }
                // Whitespace is preserved because a signature digests the document text, and
                // whitespace normalized after signing would no longer match it.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(docToSign);
                // The signed document returned here replaces doc, so the later Signature lookup
                // searches the signed tree.
                doc = Xades.SignEnveloped(doc, cert, shaHash, null);
                xmlResult = doc.OuterXml;
                if(addXMLDeclaration)
                {
                    xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                    logger.WriteInfo("Dodano deklarację XML");
                }

                // Validation runs on the serialized string, declaration included, and on the whole
                // document before any extraction. On failure xmlResult still holds the signed text
                // and errorDesc carries the validator's message.
                if (withVerifySign && !Xades.ValidationSign(xmlResult, out errorDesc, true, null))
                {
                    
                    return false;
                }

                if (returnOnlyDigitialSign)
                {
                    // local-name() matches a Signature element in any namespace, and
                    // SelectSingleNode takes the first one in document order.
                    XmlNode oNode = doc.SelectSingleNode("//*[local-name()='Signature']");
                    // When no Signature element is found, control reaches the final return and the
                    // full signed document is returned instead.
                    if (oNode != null)
                    {
                        xmlResult = oNode.OuterXml;
                        return true;
                    }
                }
                return true;
            }
            catch (SpecialException ecx)
            {
                // SpecialException messages are passed through as they are, while any other
                // exception is reported with its full ToString text, stack trace included.
                errorDesc = ecx.Message;
            }
            catch (Exception ecx)
            {
                errorDesc = ecx.ToString();
            }
            return false;
        }


        /// <param name="pathToSource">Ścieżka do dokumentu do podpisania</param>
        /// <param name="pathToTarget">Ścieżka do zapisywanego dokumentu</param>
        /// <param name="xpath">XPath do elementu do podpisania</param>
        /// <param name="certFileRaw">Certyfikat w formie binarnej</param>
        /// <param name="password">Hasło do certyfikatu</param>
        /// <param name="shaHash">Funkcja skrótu</param>
        /// <param name="addXmlDeclaration">Czy zapisywany wynik ma zawierać deklarację XML</param>
        /// <param name="errorDesc">Opis błędu</param>
        /// <returns>Status powodzenia</returns>
        public static bool SignXML(
                            string pathToSource,
                            string pathToTarget,
                            string xpath,
                            byte[] certFileRaw,
                            string password,
                            int shaHash,
                            bool addXmlDeclaration,
                            out string errorDesc)
        {
            // The source path, the presence of an XPath and its syntax are checked before the file
            // is read or the certificate opened.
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
                // Compile checks only syntax; whether the expression selects anything in this
                // document is found out after loading.
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {

                // Reading and parsing have their own catches so that the message names the stage
                // that failed; the outer catches cover the remaining steps.
                string text = null;
                XmlDocument doc;
                try
                {
                    text = File.ReadAllText(pathToSource);
                }
                catch (Exception ecx)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + ecx.ToString();
                    return false;
                }
                doc = new XmlDocument();
                try
                {
                    doc.LoadXml(text);
                }
                catch (Exception ecx)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + ecx.ToString();
                    return false;
                }



                // The cast yields null both when nothing matches and when the match is not an
                // element, such as an attribute or text node; both cases end in the 'Zły XPath'
                // message.
                var docToSignElement = doc.SelectSingleNode(xpath) as XmlElement;
                if (docToSignElement != null)
                {

                    X509Certificate2 cert = CertificateHelper.ReadCertificate(certFileRaw, password, ref errorDesc, true, true, shaHash);
                    if (cert == null)
                    {
                        return false;
                    }
                    // Reloading the same XmlDocument from the element's markup drops everything
                    // outside that element. Example: for <root><a>1</a></root> and /root/a, only
                    // <a>1</a> is signed and written to the target.
                    doc.LoadXml(docToSignElement.OuterXml);
                    doc = Xades.SignEnveloped(doc, cert, shaHash, null);
                    string xmlResult = doc.OuterXml;
                    if(addXmlDeclaration)
                    {
                        xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                        logger.WriteInfo("Dodano deklarację XML");
                    }

                    try
                    {
                        // WriteAllText creates or overwrites pathToTarget and writes UTF-8 without
                        // a byte order mark.
                        File.WriteAllText(pathToTarget, xmlResult);
                    }
                    catch (Exception ecx)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + ecx.ToString();
                        return false;
                    }

                    return true;
                }
                else
                {
                    errorDesc = "Zły XPath";
                }
            }
            catch (SpecialException ecx)
            {
                errorDesc = ecx.Message;
            }
            catch (Exception ecx)
            {
                errorDesc = ecx.ToString();
            }
            return false;
        }

        /// <param name="certFileRaw">Certyfikat w formie binarnej</param>
        /// <param name="password">Hasło do certyfikatu</param>
        /// <param name="withVerifySign">Czy po wygenerowaniu podpisu ma być sprawdzany (true) czy nie (false)</param>
        /// <param name="shaHash">Funkcja skrótu</param>
        /// <param name="addXmlDeclaration">Czy wynik ma zawierać deklarację XML</param>
        /// <param name="errorDesc">Opis błędu</param>
        /// <returns>Status powodzenia</returns>
        public static bool SignDocXPath(
            string docToSign,
            string xpath,
            byte[] certFileRaw,
            string password,
            bool withVerifySign,
            int shaHash,
            bool addXmlDeclaration,
            out string errorDesc,
            out string xmlResult)
        {
            // Outputs start as empty strings here, not null, so callers see "" on early failure.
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
                // Follows the same element-selection flow as SignXML, but on in-memory text, with
                // whitespace preserved and optional verification of the result.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(docToSign);



                var docToSignElement = doc.SelectSingleNode(xpath) as XmlElement;
                if (docToSignElement != null)
                {

                    X509Certificate2 cert = CertificateHelper.ReadCertificate(certFileRaw, password, ref errorDesc, true, true, shaHash);
                    if (cert == null)
                    {
                        return false;
                    }
                    // Loading the element's OuterXml replaces the whole document, so only the
                    // selected element is signed and returned.
                    doc.LoadXml(docToSignElement.OuterXml);
                    doc = Xades.SignEnveloped(doc, cert, shaHash, null);
                    xmlResult = doc.OuterXml;
                    if (addXmlDeclaration)
                    {
                        xmlResult = XMLHelper.AddXmlDeclaration(xmlResult);
                        logger.WriteInfo("Dodano deklarację XML");
                    }
                    // When verification fails, xmlResult keeps the signed text and errorDesc holds
                    // the validator's message, but the method returns false.
                    if (withVerifySign && !Xades.ValidationSign(xmlResult, out errorDesc, true, null))
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    // Execution reaches the final false, and errorDesc keeps this message because
                    // no exception replaced it.
                    errorDesc = "Zły XPath.";
                }


            }
            catch (SpecialException ecx)
            {
                errorDesc = ecx.Message;
            }
            catch (Exception ecx)
            {
                errorDesc = ecx.ToString();
            }
            return false;
        }
    }
}
