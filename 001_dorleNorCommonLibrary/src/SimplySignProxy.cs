/*
 * Wraps the XML and PDF remote signing services in methods that report failures through errorDesc
 * and a false or empty result. Each public operation comes as a pair of overloads: one
 * authenticates with an existing apiToken, the other with clientId, username and token. Both
 * create the service in a using declaration and forward it to a private worker, so the service is
 * disposed only after the worker has finished. Each worker calls ValidateParams before any remote
 * call, then signs, validates or queries. It maps a HandledException to its message and any other
 * exception to its full ToString text. GetToken lets a caller get an apiToken once and reuse it
 * with the token overloads.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

namespace dorleNor.Common.Library
{
    public static class SimplySignProxy
    {
        /// <summary>
        /// Exchanges client credentials for an API token and its lifetime. On any failure it
        /// returns false and apiToken stays null.
        /// </summary>
        public static bool GetToken(bool prodConfig, string clientId, string username, string token, out string errorDesc, out string apiToken, out int expiresIn)
        {
            errorDesc = null;
            apiToken = null;
            expiresIn = 0;
            try
            {
                // Unlike the other public methods, the service is created inside the try, so a
                // failing constructor is also reported through errorDesc.
                using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
                service.ValidateParams();
                apiToken = service.GetApiToken(out expiresIn);
                return true;
            }
            catch (HandledException ex)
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
        /// The two public overloads differ only in how the service authenticates; the private
        /// worker further down does the actual work.
        /// </summary>
        public static List<UserCerts> GetAllUserCerts(bool prodConfig, string apiToken, bool onlyActive, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, apiToken);
            return GetAllUserCerts(prodConfig, service, onlyActive, out errorDesc);
        }

        public static List<UserCerts> GetAllUserCerts(bool prodConfig, string clientId, string username, string token, bool onlyActive, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
            return GetAllUserCerts(prodConfig, service, onlyActive, out errorDesc);
        }

        /// <summary>
        /// Signs toSign as XML and can also verify or trim the result; the private SignDoc
        /// describes the steps.
        /// </summary>
        public static bool SignDoc(string toSign, bool prodConfig, string apiToken, string pem, string config, string cardNo, string cardPin, bool withVerifySign, bool returnOnlyDigitialSign, out string errorDesc, out string xmlResult)
        {
            using var service = new SimplySignXAdESService(prodConfig, apiToken);
            return SignDoc(toSign, service, pem, config, cardNo, cardPin, withVerifySign, returnOnlyDigitialSign, out errorDesc, out xmlResult);
        }

        public static bool SignDoc(string toSign, bool prodConfig, string clientId, string username, string token, string pem, string config, string cardNo, string cardPin, bool withVerifySign, bool returnOnlyDigitialSign, out string errorDesc, out string xmlResult)
        {
            using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
            return SignDoc(toSign, service, pem, config, cardNo, cardPin, withVerifySign, returnOnlyDigitialSign, out errorDesc, out xmlResult);
        }

        /// <summary>
        /// Reads a file, signs a node of it and writes the result; the private SignXML describes
        /// the checks made before any remote call.
        /// </summary>
        public static bool SignXML(string pathToSource, string pathToTarget, string xpath, bool prodConfig, string apiToken, string pem, string config, string cardNo, string cardPin, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, apiToken);
            return SignXML(pathToSource, pathToTarget, xpath, service, pem, config, cardNo, cardPin, out errorDesc);
        }

        public static bool SignXML(string pathToSource, string pathToTarget, string xpath, bool prodConfig, string clientId, string username, string token, string pem, string config, string cardNo, string cardPin, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
            return SignXML(pathToSource, pathToTarget, xpath, service, pem, config, cardNo, cardPin, out errorDesc);
        }

        /// <summary>
        /// Signs the node of toSign that the XPath selects; the private SignDocXPath holds the
        /// logic.
        /// </summary>
        public static bool SignDocXPath(string toSign, string xpath, bool prodConfig, string apiToken, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string errorDesc, out string xmlResult)
        {
            using var service = new SimplySignXAdESService(prodConfig, apiToken);
            return SignDocXPath(toSign, xpath, service, pem, config, cardNo, cardPin, withVerifySign, out errorDesc, out xmlResult);
        }

        public static bool SignDocXPath(string toSign, string xpath, bool prodConfig, string clientId, string username, string token, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string errorDesc, out string xmlResult)
        {
            using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
            return SignDocXPath(toSign, xpath, service, pem, config, cardNo, cardPin, withVerifySign, out errorDesc, out xmlResult);
        }

        /// <summary>
        /// The many out values are filled by service.GetUserDataFromSign; the private worker sets
        /// the defaults used on failure.
        /// </summary>
        public static bool GetUserDataFromSign(string toSign, bool prodConfig, string apiToken, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, apiToken);
            return GetUserDataFromSign(toSign, prodConfig, service, pem, config, cardNo, cardPin, withVerifySign, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);
        }

        public static bool GetUserDataFromSign(string toSign, bool prodConfig, string clientId, string username, string token, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            using var service = new SimplySignXAdESService(prodConfig, clientId, username, token);
            return GetUserDataFromSign(toSign, prodConfig, service, pem, config, cardNo, cardPin, withVerifySign, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);
        }

        /// <summary>
        /// Reads user fields from raw certificate bytes through the static
        /// SimplySignXAdESService.GetUserData, so no service instance or credentials are needed.
        /// </summary>
        public static bool GetUserData(byte[] certFileRaw, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            serialNumberSubject = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            // Every out value is assigned first because the catch paths return without touching
            // them. gender, being a char, uses a space as its empty value.
            gender = ' ';
            validFrom = null;
            validTo = null;
            try
            {
                return SimplySignXAdESService.GetUserData(certFileRaw, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo);
            }
            catch (HandledException ex)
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
        /// PDF signing uses SimplySignPAdESService and, unlike the XML paths, takes no config
        /// argument.
        /// </summary>
        public static bool SignPDF(byte[] pdfToSign, bool prodConfig, string apiToken, string pem, string cardNo, string cardPin, out string errorDesc, out byte[] pdfResult)
        {
            using var service = new SimplySignPAdESService(prodConfig, apiToken);
            return SignPDF(pdfToSign, service, pem, cardNo, cardPin, out errorDesc, out pdfResult);
        }

        public static bool SignPDF(byte[] pdfToSign, bool prodConfig, string clientId, string username, string token, string pem, string cardNo, string cardPin, out string errorDesc, out byte[] pdfResult)
        {
            using var service = new SimplySignPAdESService(prodConfig, clientId, username, token);
            return SignPDF(pdfToSign, service, pem, cardNo, cardPin, out errorDesc, out pdfResult);
        }

        /// <summary>
        /// On failure this returns an empty list with errorDesc set. An empty list therefore does
        /// not by itself signal an error; errorDesc does.
        /// </summary>
        private static List<UserCerts> GetAllUserCerts(bool prodConfig, SimplySignXAdESService service, bool onlyActive, out string errorDesc)
        {
            errorDesc = null;
            try
            {
                service.ValidateParams();
                return service.GetAllUserCerts(onlyActive);
            }
            catch (HandledException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return new List<UserCerts>();
        }

        private static bool SignDoc(string toSign, SimplySignXAdESService service, string pem, string config, string cardNo, string cardPin, bool withVerifySign, bool returnOnlyDigitialSign, out string errorDesc, out string xmlResult)
        {
            errorDesc = null;
            xmlResult = null;
            try
            {
                service.ValidateParams();
                xmlResult = service.Sign(pem, toSign, cardNo, cardPin, config);

                // PreserveWhitespace keeps the signed text exactly as the service returned it.
                // Letting XmlDocument drop whitespace could change the content the signature
                // digests cover and make verification fail. A malformed reply throws here and is
                // reported through the general catch.
                var xml = new XmlDocument() { PreserveWhitespace = true };
                xml.LoadXml(xmlResult);

                // Verification runs on the full signed document, before any trimming. If it fails,
                // xmlResult still holds the signed XML while the method returns false with the
                // reason in errorDesc.
                if (withVerifySign)
                {
                    if (!Xades.ValidationSign(xml, out errorDesc, true))
                    {
                        return false;
                    }
                }

                if (returnOnlyDigitialSign)
                {
                    // local-name() matches a Signature element whatever its namespace prefix, and
                    // SelectSingleNode takes the first one in document order. If none is found,
                    // the full document is returned and the call still succeeds.
                    var signature = xml.SelectSingleNode("//*[local-name()='Signature']");
                    if (signature != null)
                    {
                        xmlResult = signature.OuterXml;
                        return true;
                    }
                }

                return true;
            }
            catch (HandledException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

        private static bool SignXML(string pathToSource, string pathToTarget, string xpath, SimplySignXAdESService service, string pem, string config, string cardNo, string cardPin, out string errorDesc)
        {
            // errorDesc starts as an empty string here rather than null as in SignDoc, so a
            // successful call returns string.Empty.
            errorDesc = string.Empty;

            // Input checks come before the try so that a bad path or XPath fails without
            // contacting the service. pathToTarget is first used at the write step, so problems
            // with it surface only there.
            if (string.IsNullOrEmpty(pathToSource) || !System.IO.File.Exists(pathToSource))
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
                // Compiling checks syntax only. An expression such as "a[" is rejected here, while
                // a well-formed one that matches nothing passes and is reported as "Zły XPath"
                // further down.
                XPathExpression.Compile(xpath);
            }
            catch (XPathException)
            {
                errorDesc = "Niepoprawny XPath.";
                return false;
            }

            try
            {
                string xmlToSign;
                try
                {
                    // Read and parse failures get separate messages, so the caller can tell an
                    // unreadable file from content that is not valid XML.
                    xmlToSign = System.IO.File.ReadAllText(pathToSource);
                }
                catch (Exception ex)
                {
                    errorDesc = "Nie można odczytać pliku do podpisu: " + ex.ToString();
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(xmlToSign);
                }
                catch (Exception ex)
                {
                    errorDesc = "Plik do podpisu nie zawiera poprawnej zawartości: " + ex.ToString();
                    return false;
                }

                // Only the first matching node is signed, and the service receives just its
                // OuterXml. The output is therefore that signed fragment, not the whole source
                // document. A prefixed XPath compiles, but without a namespace manager it throws
                // here and lands in the general catch.
                XmlNode node = doc.SelectSingleNode(xpath);
                if (node != null)
                {
                    service.ValidateParams();
                    var xmlResult = service.Sign(pem, node.OuterXml, cardNo, cardPin, config);

                    try
                    {
                        // WriteAllText creates or overwrites pathToTarget. A failure here comes
                        // after the remote signing has already succeeded.
                        System.IO.File.WriteAllText(pathToTarget, xmlResult);
                    }
                    catch (Exception ex)
                    {
                        errorDesc = "Nie można zapisać pliku z podpisem: " + ex.ToString();
                        return false;
                    }

                    return true;
                }

                // Reached when the XPath is valid but selects no node; the method then falls
                // through to return false.
                errorDesc = "Zły XPath";
            }
            catch (HandledException ex)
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
        /// The in-memory counterpart of SignXML. Here invalid input XML is reported through the
        /// general catch with the exception text, not with its own message.
        /// </summary>
        private static bool SignDocXPath(string toSign, string xpath, SimplySignXAdESService service, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string errorDesc, out string xmlResult)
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
                var doc = new XmlDocument();
                // Parsed without PreserveWhitespace, so the node sent for signing is serialised
                // from this DOM rather than copied from the original text.
                doc.LoadXml(toSign);

                XmlNode node = doc.SelectSingleNode(xpath);
                if (node != null)
                {
                    service.ValidateParams();
                    xmlResult = service.Sign(pem, node.OuterXml, cardNo, cardPin, config);

                    // The signed reply is reloaded with whitespace preserved so verification sees
                    // exactly the text the service returned. If verification fails, xmlResult
                    // still contains that reply.
                    var xmlRes = new XmlDocument() { PreserveWhitespace = true };
                    xmlRes.LoadXml(xmlResult);

                    if (withVerifySign)
                    {
                        if (!Xades.ValidationSign(xmlRes, out errorDesc, true))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                errorDesc = "Zły XPath.";
            }
            catch (HandledException ex)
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
        /// Defaults every out value first because the catch paths return without assigning them. On
        /// success all values, including errorDesc, come from the service call.
        /// </summary>
        private static bool GetUserDataFromSign(string toSign, bool prodConfig, SimplySignXAdESService service, string pem, string config, string cardNo, string cardPin, bool withVerifySign, out string serialNumber, out string serialNumberSubject, out string firstName, out string lastName, out string PESEL, out string dateOfBirth, out char gender, out string validFrom, out string validTo, out string errorDesc)
        {
            errorDesc = null;
            serialNumber = null;
            serialNumberSubject = null;
            firstName = null;
            lastName = null;
            PESEL = null;
            dateOfBirth = null;
            gender = ' ';
            validFrom = null;
            validTo = null;
            try
            {
                service.ValidateParams();
                return service.GetUserDataFromSign(toSign, pem, config, cardNo, cardPin, withVerifySign, out serialNumber, out serialNumberSubject, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out validFrom, out validTo, out errorDesc);
            }
            catch (HandledException ex)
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
        /// The PDF travels as Base64 in both directions: bytes are encoded for the service and its
        /// reply is decoded back. A null pdfToSign, or a reply that is not valid Base64, throws and
        /// is reported through the general catch, leaving signedPdfResult null.
        /// </summary>
        private static bool SignPDF(byte[] pdfToSign, SimplySignPAdESService service, string pem, string cardNo, string cardPin, out string errorDesc, out byte[] signedPdfResult)
        {
            errorDesc = null;
            signedPdfResult = null;
            try
            {
                service.ValidateParams();
                var result = service.Sign(Convert.ToBase64String(pdfToSign), pem, cardNo, cardPin);

                signedPdfResult = Convert.FromBase64String(result);
                return true;
            }
            catch (HandledException ex)
            {
                errorDesc = ex.Message;
            }
            catch (Exception ex)
            {
                errorDesc = ex.ToString();
            }

            return false;
        }

    }

    /// <summary>
    /// Plain data holder for one certificate as returned in the GetAllUserCerts lists; it has no
    /// behaviour of its own.
    /// </summary>
    public class UserCerts
    {
        public string PEM { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string SerialNumber { get; set; }
        public string Thumbprint { get; set; }
        public string CardNo { get; set; }
    }
}
