#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

#endregion

namespace dorleNor.Common.Library
{
    internal static class EnvelopeHelper
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        public enum SoapNS
        {
            Envelope11, // "http://schemas.xmlsoap.org/soap/envelope/";
            Envelope12, // "http://www.w3.org/2003/05/soap-envelope";
            Security, // "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            SecurityUtils, // "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            Addressing, // "http://www.w3.org/2005/08/addressing";
            AddressingMS, // "http://schemas.microsoft.com/ws/2005/05/addressing/none";
            Encryption, // "http://www.w3.org/2001/04/xmlenc#";
            Signature // "http://www.w3.org/2000/09/xmldsig#";
        }

        private static readonly Dictionary<SoapNS, string> nsDict = new Dictionary<SoapNS, string> {
            {SoapNS.Envelope11, "http://schemas.xmlsoap.org/soap/envelope/"},
            {SoapNS.Envelope12, "http://www.w3.org/2003/05/soap-envelope"},
            {SoapNS.Security, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"},
            {SoapNS.SecurityUtils, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"},
            {SoapNS.Addressing, "http://www.w3.org/2005/08/addressing"},
            {SoapNS.AddressingMS, "http://schemas.microsoft.com/ws/2005/05/addressing/none"},
            {SoapNS.Encryption, "http://www.w3.org/2001/04/xmlenc#"},
            {SoapNS.Signature, "http://www.w3.org/2000/09/xmldsig#"}
        };

        private static readonly Dictionary<SoapNS, string> nsPrefixDict = new Dictionary<SoapNS, string> {
            {SoapNS.Envelope11, "soap"},
            {SoapNS.Envelope12, "soap"},
            {SoapNS.Security, "wsse"},
            {SoapNS.SecurityUtils, "wsu"},
            {SoapNS.Addressing, "wsa"},
            {SoapNS.AddressingMS, "wsa"},
            {SoapNS.Encryption, "xenc"},
            {SoapNS.Signature, "ds"}
        };

        private static XmlElement CreateElement(this XmlDocument doc, string tag, SoapNS ns)
        {
            return doc.CreateElement(nsPrefixDict[ns], tag, nsDict[ns]);
        }

        private static XmlAttribute CreateAttribute(this XmlDocument doc, string tag, SoapNS ns)
        {
            return doc.CreateAttribute(nsPrefixDict[ns], tag, nsDict[ns]);
        }

        private static void RegisterNamespaces(XmlNamespaceManager nManager, SoapNS soapNamespace)
        {
            nManager.AddNamespace(nsPrefixDict[soapNamespace], nsDict[soapNamespace]);    // rejestracja przestrzeni nazw używanej SOAP
            foreach(SoapNS ns in Enum.GetValues(typeof(SoapNS))) {                                // rejestracja pozostałych przestrzeni nazw
                if((ns != SoapNS.Envelope11) && (ns != SoapNS.Envelope12)) {
                    nManager.AddNamespace(nsPrefixDict[ns], nsDict[ns]);
                }
            }
        }

        /// <summary>
        /// Próbuje odczytac i zwrócic informacje o wersji SOAP podanej koperty.
        /// </summary>
        /// <param name="envelope">Koperta SOAP</param>
        /// <returns><see cref="SoapVersion.Soap11"/> jeżeli taka wersja. <see cref="SoapVersion.Soap12"/> jeżeli taka wersja. W innym przypadku null.</returns>
        public static SoapVersion? CheckSoapVersion(string envelope)
        {
            try {
                XmlDocument doc = new XmlDocument {PreserveWhitespace = true};
                doc.LoadXml(envelope);
                if(doc.DocumentElement.NamespaceURI == nsDict[SoapNS.Envelope11])
                    return SoapVersion.Soap11;
                if(doc.DocumentElement.NamespaceURI == nsDict[SoapNS.Envelope12])
                    return SoapVersion.Soap12;

                return null;
            }
            catch(System.Xml.XmlException x) {
                throw new HandledException("Koperta nie ma prawidłowej formy XML: '" + x.Message + "'.");
            }
            catch(Exception x) {
                throw new HandledException(string.Format("Wystąpił błąd podczas odczytu wersji SOAP przekazanej koperty: '{0}'.", x));
            }
        }

        public static XmlNode GetSoapFault(string response)
        {
            XmlDocument doc = new XmlDocument {PreserveWhitespace = true};
            doc.LoadXml(response);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("soap", doc.DocumentElement.NamespaceURI);
            return doc.SelectSingleNode("/soap:Envelope/soap:Body/soap:Fault", nsmgr);
        }

        public static string Sign(string envelope, X509Certificate2 certToSign, string signRefId1, string signRefId2, int addTimestampMinutes)
        {
            XmlDocument doc;
            try{
                doc = new XmlDocument {PreserveWhitespace = true};
                doc.LoadXml(envelope);
            }
            catch(Exception ex){
                throw new HandledException(string.Format("Wystąpił błąd podczas ładowania koperty do podpisu: '{0}'.", ex.Message));
            }
            return SignEnvelopeMsg(doc, certToSign, signRefId1, signRefId2, addTimestampMinutes);
        }

        private static SoapNS GetSoapNamescape(XmlDocument doc)
        {
            foreach (XmlAttribute attribute in doc.DocumentElement.Attributes) {
                if (attribute.InnerText == nsDict[SoapNS.Envelope11])
                    return SoapNS.Envelope11;
                if (attribute.InnerText == nsDict[SoapNS.Envelope12])
                    return SoapNS.Envelope12;
            }
            throw new HandledException("Nie wykryto wersji SOAP w zadanej kopercie.");
        }

        public static string SignEnvelopeMsg(XmlDocument doc, X509Certificate2 certToSign, string signRefId1, string signRefId2, int addTimestampMinutes)
        {
            if (doc == null)
                throw new HandledException("Brak lub pusta koperta do podpisu.");
            if (certToSign == null)
                throw new HandledException("Brak certyfikatu do podpisu.");
            if (!certToSign.HasPrivateKey)
                throw new HandledException("Brak klucza prywatnego w przesłanym certyfikacie.");

            SoapNS soapNamescape = GetSoapNamescape(doc);
            XmlNamespaceManager nManager = new XmlNamespaceManager(doc.NameTable);
            RegisterNamespaces(nManager, soapNamescape);

            XmlElement body = (XmlElement) doc.GetElementsByTagName("Body", nsDict[soapNamescape])[0];
            XmlElement header = (XmlElement) doc.GetElementsByTagName("Header", nsDict[soapNamescape])[0];
            if (header == null) {
                header = doc.CreateElement("Header", soapNamescape);
                doc.DocumentElement.InsertBefore(header, body);
                logger.WriteInfo("Dodanie elementu soap:header");
            }
           
            XmlElement security = doc.CreateElement("Security", SoapNS.Security);       // wsse.Security
            XmlAttribute mustUnderstand = doc.CreateAttribute("mustUnderstand", soapNamescape);
            mustUnderstand.InnerText = "1";
            security.Attributes.Append(mustUnderstand);
            if (header.HasChildNodes)
                header.InsertBefore(security, header.FirstChild);               // soap:Header/wsse:Security jako pierwszy element
            else
                header.AppendChild(security);

            // zapewnianie unikalności SOAP Header/Security/Timestamp, SignedInfo oraz SOAP Header/Security/BinarySecurityToken/Id
            string tsRealId = null;
            if (addTimestampMinutes > 0) {

                XmlElement timestamp = doc.CreateElement("Timestamp", SoapNS.SecurityUtils);
                XmlAttribute id = doc.CreateAttribute("Id", SoapNS.SecurityUtils);
                tsRealId = "TS-" + Guid.NewGuid().ToString("N");
                id.InnerText = tsRealId;
                timestamp.Attributes.Append(id);
        
                XmlElement created = doc.CreateElement("Created", SoapNS.SecurityUtils);
                XmlElement expires = doc.CreateElement("Expires", SoapNS.SecurityUtils);
                timestamp.AppendChild(created);
                timestamp.AppendChild(expires);
        
                DateTime now = DateTime.UtcNow;
                created.InnerText = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                expires.InnerText = now.AddMinutes(addTimestampMinutes).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                security.AppendChild(timestamp);
            }

            SignedXmlNs signedXml= new SignedXmlNs(doc, nsPrefixDict[SoapNS.SecurityUtils] + ":Id", nManager);
            signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString("N");

            signedXml.SigningKey = certToSign.PrivateKey;

            string securityTokenId = "X509-" + Guid.NewGuid().ToString("N");

            KeyInfoNode keyInfoNode = new KeyInfoNode();
            XmlElement securityTokenReference = doc.CreateElement("SecurityTokenReference", SoapNS.Security);
            XmlAttribute attachmentrefId = doc.CreateAttribute("Id", SoapNS.SecurityUtils);
            attachmentrefId.InnerText = "STR-" + Guid.NewGuid().ToString("N");
            securityTokenReference.Attributes.Append(attachmentrefId);
            XmlElement reference = doc.CreateElement("Reference", SoapNS.Security);
            XmlAttribute valueType = doc.CreateAttribute("ValueType");
            valueType.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            reference.Attributes.Append(valueType);

            XmlAttribute uri = doc.CreateAttribute("URI");
            uri.InnerText = "#" + securityTokenId;

            reference.Attributes.Append(uri);
            securityTokenReference.AppendChild(reference);

            keyInfoNode.LoadXml(securityTokenReference);
            KeyInfo keyInfo = new KeyInfo { Id = "KI-" + Guid.NewGuid().ToString("N") };
            keyInfo.AddClause(keyInfoNode);
            signedXml.KeyInfo = keyInfo;

            if (string.IsNullOrEmpty(signRefId1))
                throw new HandledException("Brak elementu podpisu.");

            Reference reference1 = new Reference();
            reference1.Uri = "#" + signRefId1;
            reference1.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            reference1.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference1);

            if (!string.IsNullOrEmpty(signRefId2)) {
                Reference reference2 = new Reference();
                reference2.Uri = "#" + signRefId2;
                reference2.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                reference2.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(reference2);
            }

            if (!string.IsNullOrEmpty(tsRealId)) {
                Reference tsReference = new Reference();
                tsReference.Uri = "#" + tsRealId;
                tsReference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                tsReference.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(tsReference);
            }

            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

            logger.WriteInfo("Przeliczanie podpisu");
            signedXml.ComputeSignature();
            XmlElement signature = signedXml.GetXml();
            signedXml.ComputeSignature();
            logger.WriteInfo("Przeliczono podpis");

            XmlElement binaryToken = doc.CreateElement("BinarySecurityToken", SoapNS.Security);
            XmlAttribute bstId = doc.CreateAttribute("Id", SoapNS.SecurityUtils);
            bstId.InnerText = securityTokenId;
            binaryToken.Attributes.Append(bstId);
            valueType = doc.CreateAttribute("ValueType");
            valueType.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            binaryToken.Attributes.Append(valueType);
            XmlAttribute encType = doc.CreateAttribute("EncodingType");
            encType.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
            binaryToken.Attributes.Append(encType);
            binaryToken.InnerText = Convert.ToBase64String(certToSign.GetRawCertData());
            security.AppendChild(binaryToken);
            logger.WriteInfo("Utworzono i dodano element BinarySecurityToken");
            security.AppendChild(signature);
            logger.WriteInfo("Dodano podpis do dokumentu");

            return doc.OuterXml;
        }

        private static string CallWebService(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType? protocolVersion = null, bool skipServerCertificateValidation = false, bool debugMode = false) {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);

            ServicePointManager.SecurityProtocol = protocolVersion ?? SecurityProtocolType.Tls12;

            if (skipServerCertificateValidation) {
                request.ServerCertificateValidationCallback = delegate { return true; };
                logger.WriteInfo("Pominięto weryfikację certyfikatu serwera");
            }

            if (soapVersion == SoapVersion.Soap12)
                request.ContentType = "application/soap+xml;charset=UTF-8;action=\"" + soapAction + "\"";
            else {
                request.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
                request.ContentType = "text/xml;charset=UTF-8";
            }

            request.Method = "POST";
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;

            if (cert != null) {
                request.ClientCertificates.Add(cert);
            }

            logger.WriteInfo(string.Format("Użycie wersji SOAP: {0}", soapVersion));
            logger.WriteInfo(string.Format("Użycie protokołu: {0}", ServicePointManager.SecurityProtocol));

            byte[] requestBody = Encoding.UTF8.GetBytes(envelope);
            using (Stream stream = request.GetRequestStream()) {
                stream.Write(requestBody, 0, requestBody.Length);
            }
            logger.WriteInfo("Wysłanie żądania pod adres: " + uri + ", zawartość: " + Environment.NewLine + envelope);
            using (WebResponse response = request.GetResponse()){
                logger.WriteInfo(string.Format("Nagłówki żądania: {0}{1}", Environment.NewLine, request.Headers));

                using (var sr = new StreamReader(response.GetResponseStream())) {
                    logger.WriteInfo(string.Format("Nagłówki odpowiedzi: {0}{1}", Environment.NewLine, response.Headers));

                    string str = sr.ReadToEnd();
                    logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + str);
                    return str;
                }
            }
        }

        private static string CallWebServiceWithResendIfTlsFailed(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType? protocolVersion = null, bool skipServerCertificateValidation = false, bool debugMode = false) {
            try {
                return CallWebService(envelope, soapAction, soapVersion, cert, uri, timeout, protocolVersion, skipServerCertificateValidation, debugMode);
            }
            catch(WebException webEx) when(webEx.Status == WebExceptionStatus.SecureChannelFailure)  {
                return CallWebService(envelope, soapAction, soapVersion, cert, uri, timeout, protocolVersion, skipServerCertificateValidation, debugMode);
            }
        }

        /// <summary>
        /// Wysyła koperte SOAP.
        /// </summary>
        /// <param name="envelope">Koperta</param>
        /// <param name="soapAction">Akcja SOAP</param>
        /// <param name="soapVersion">Wersja SOAP</param>
        /// <param name="cert">Certyfikat TLS</param>
        /// <param name="uri">Adres usługi</param>
        /// <param name="timeout">Timeout</param>
        /// <param name="protocolVersion">Wersja protokołu do komunikacji.</param>
        /// <param name="skipServerCertificateValidation">Jeżeli true nie sprawdza poprawności certyfikatu serwera, jeżeli false sprawdza</param>
        public static bool Send(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType protocolVersion, bool skipServerCertificateValidation, bool debugMode, ref string errorDesc, ref string plainResult) {
            try {
                plainResult = CallWebServiceWithResendIfTlsFailed(envelope, soapAction, soapVersion, cert, uri, timeout, protocolVersion, skipServerCertificateValidation, debugMode);
                return true;
            }
            catch (UriFormatException) {
                errorDesc = "Nieprawidłowy adres usługi.";
            }
            catch (WebException wEx) {
                if (wEx.Status == WebExceptionStatus.ProtocolError) {
                    if (wEx.Response != null && wEx.Response is HttpWebResponse) {
                        HttpWebResponse response = wEx.Response as HttpWebResponse;

                        logger.WriteInfo(string.Format("Serwer zwrócił kod HTTP: {0}", (int)response.StatusCode));
                        errorDesc = string.Format("Wystąpił błąd komunikacji o kodzie HTTP: {0}", (int)response.StatusCode);
                        try {
                            using (var sr = new StreamReader(wEx.Response.GetResponseStream())) {
                                logger.WriteInfo(string.Format("Nagłówki odpowiedzi: {0}{1}", Environment.NewLine, response.Headers));
                                string tmp2 = sr.ReadToEnd();
                                logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + tmp2);

                                if (Utils.HasValue(tmp2, true))
                                    plainResult = tmp2;
                            }
                        }
                        catch(Exception ex) {
                            errorDesc += string.Format(" Nie udało się dokonać odczytu odpowiedzi z powodu błędu: '{0}'.", ex);
                        }
                    }
                    else {
                        errorDesc = "Wystąpił błąd protokołu komunikacji.";
                    }
                }
                else {
                    logger.WriteInfo(string.Format("Status wyjątku błędu komunikacyjnego: {0}", wEx.Status));
                    switch (wEx.Status) {
                        case WebExceptionStatus.Timeout:
                            errorDesc = "Wystąpił błąd przekroczenia czasu operacji (timeout).";
                            break;
                        case WebExceptionStatus.SecureChannelFailure:
                            errorDesc = "Wystąpił błąd podczas tworzenia bezpiecznego kanału komunikacji (SSL\\TLS).";
                            break;
                        case WebExceptionStatus.TrustFailure:
                            errorDesc = "Wystąpił błąd podczas walidacji certyfikatu serwera (nieprawidłowy, nieważny lub wydany przez niezaufanego dostawcę certyfikat).";
                            break;
                        case WebExceptionStatus.NameResolutionFailure:
                            errorDesc = "Wystąpił błąd podczas rozwiązywania nazwy serwera usługi lub komputer nie ma połączenia z siecią.";
                            break;
                        case WebExceptionStatus.ConnectFailure:
                            errorDesc = "Wystąpił błąd połączenia do serwera usługi lub komputer nie ma połączenia z siecią.";
                            break;
                        default:
                            errorDesc = string.Format("Wystąpił błąd komunikacji typu: '{0}'.", wEx.Status);
                            break;
                    }
                }
            }
            catch (Exception ex) {
                errorDesc = "Wystąpił błąd podczas komunikacji: '" + ex.Message + "'.";
            }

            return false;
        }
    }
}
