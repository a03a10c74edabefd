/*
 * Builds, signs and sends SOAP envelopes as strings. Sign parses text into a whitespace-preserving
 * XmlDocument and hands it to SignEnvelopeMsg. That method finds the envelope version, makes sure
 * a Header exists and puts a wsse:Security block first in it. It can also add a wsu:Timestamp,
 * then signs the referenced elements and appends a BinarySecurityToken with the certificate plus
 * the signature. Send posts an envelope through CallWebServiceWithResendIfTlsFailed and
 * CallWebService and turns failures into a Polish text in errorDesc. The two static dictionaries,
 * both keyed by SoapNS, supply the namespace URIs and prefixes used by the element helpers and the
 * namespace manager.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace dorleNor.Common.Library
{
    internal static class EnvelopeHelper
    {

        /// <summary>
        /// Shared by all methods; signing logs its progress steps and sending logs the full
        /// envelope, the headers and the response body.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Keys into nsDict and nsPrefixDict; every member needs an entry in both, because
        /// RegisterNamespaces walks all enum values and the dictionary indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        public enum SoapNS
        {
            Envelope11,
            Envelope12,
            Security,
            SecurityUtils,
            Addressing,
            AddressingMS,
            Encryption,
            Signature
        }

        /// <summary>
        /// Namespace URI per SoapNS; the Envelope11 and Envelope12 values are also compared with
        /// the document to tell SOAP 1.1 from SOAP 1.2.
        /// </summary>
        private static readonly Dictionary<SoapNS, string> nsDict = new Dictionary<SoapNS, string>
        {
            {SoapNS.Envelope11, "http://schemas.xmlsoap.org/soap/envelope/"},
            {SoapNS.Envelope12, "http://www.w3.org/2003/05/soap-envelope"},
            {SoapNS.Security, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"},
            {SoapNS.SecurityUtils, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"},
            {SoapNS.Addressing, "http://www.w3.org/2005/08/addressing"},
            {SoapNS.AddressingMS, "http://schemas.microsoft.com/ws/2005/05/addressing/none"},
            {SoapNS.Encryption, "http://www.w3.org/2001/04/xmlenc#"},
            {SoapNS.Signature, "http://www.w3.org/2000/09/xmldsig#"}
        };

        /// <summary>
        /// Prefix per SoapNS; both envelope versions share 'soap' and both addressing entries share
        /// 'wsa', so a prefix alone does not tell which URI is meant.
        /// </summary>
        private static readonly Dictionary<SoapNS, string> nsPrefixDict = new Dictionary<SoapNS, string>
        {
            {SoapNS.Envelope11, "soap"},
            {SoapNS.Envelope12, "soap"},
            {SoapNS.Security, "wsse"},
            {SoapNS.SecurityUtils, "wsu"},
            {SoapNS.Addressing, "wsa"},
            {SoapNS.AddressingMS, "wsa"},
            {SoapNS.Encryption, "xenc"},
            {SoapNS.Signature, "ds"}
        };

        /// <summary>
        /// Pairs the prefix and URI looked up for ns, so CreateElement(doc, "Security",
        /// SoapNS.Security) gives wsse:Security in the secext namespace.
        /// </summary>
        private static XmlElement CreateElement(this XmlDocument doc, string tag, SoapNS ns)
        {
            return doc.CreateElement(nsPrefixDict[ns], tag, nsDict[ns]);
        }

        /// <summary>
        /// Attribute counterpart of CreateElement, used for the wsu:Id attributes and for
        /// mustUnderstand in the envelope namespace.
        /// </summary>
        private static XmlAttribute CreateAttribute(this XmlDocument doc, string tag, SoapNS ns)
        {
            return doc.CreateAttribute(nsPrefixDict[ns], tag, nsDict[ns]);
        }

        /// <summary>
        /// Binds the chosen envelope namespace to 'soap' first; the loop skips both envelope values
        /// so that binding is not replaced, then adds the prefix of every other SoapNS member.
        /// </summary>
        private static void RegisterNamespaces(XmlNamespaceManager nManager, SoapNS soapNamespace)
        {
            nManager.AddNamespace(nsPrefixDict[soapNamespace], nsDict[soapNamespace]);

            foreach (SoapNS soapNS in Enum.GetValues(typeof(SoapNS)))
            {
                if (soapNS != SoapNS.Envelope11 && soapNS != SoapNS.Envelope12)
                {
                    nManager.AddNamespace(nsPrefixDict[soapNS], nsDict[soapNS]);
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
            try
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(envelope);

                // Only the root element's own namespace is checked: a root in the SOAP 1.2
                // namespace gives Soap12, and a well-formed document with any other root namespace
                // gives null instead of an error.
                if (doc.DocumentElement.NamespaceURI == nsDict[SoapNS.Envelope11])
                {
                    return SoapVersion.Soap11;
                }
                else if (doc.DocumentElement.NamespaceURI == nsDict[SoapNS.Envelope12])
                {
                    return SoapVersion.Soap12;
                }
                else
                {
                    return null;
                }

            }
            catch (XmlException e)
            {
                // Malformed text, including an empty string, ends here and is reported with just
                // the parser message.
                throw new HandledException($"Koperta nie ma prawidłowej formy XML: '{e.Message}'.");
            }
            catch (Exception e)
            {
                // Any other failure, such as a null envelope, is wrapped with the full exception
                // text.
                throw new HandledException($"Wystąpił błąd podczas odczytu wersji SOAP przekazanej koperty: '{e}'.");
            }
        }

        /// <summary>
        /// Binds 'soap' to whatever namespace the root uses, so one XPath finds Fault under
        /// Envelope/Body in SOAP 1.1 and 1.2 replies alike; it returns null when there is no Fault
        /// and lets parse errors propagate uncaught.
        /// </summary>
        public static XmlNode GetSoapFault(string response)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(response);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("soap", doc.DocumentElement.NamespaceURI);
            return doc.SelectSingleNode("/soap:Envelope/soap:Body/soap:Fault", nsmgr);
        }




        /// <summary>
        /// Loads the text with whitespace kept, so the signed elements are serialized back without
        /// reformatting; load errors become HandledException and all further work is done by
        /// SignEnvelopeMsg.
        /// </summary>
        public static string Sign(string envelope, X509Certificate2 certToSign, string signRefId1, string signRefId2, int addTimestampMinutes)
        {
            XmlDocument doc;
            try
            {
                doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(envelope);
            }
            catch (Exception e)
            {
                throw new HandledException($"Wystąpił błąd podczas ładowania koperty do podpisu: '{e.Message}'.");
            }
            return SignEnvelopeMsg(doc, certToSign, signRefId1, signRefId2, addTimestampMinutes);
        }

        /// <summary>
        /// Unlike CheckSoapVersion, this inspects attribute values on the root, that is its xmlns
        /// declarations: the first one equal to either envelope URI decides, so xmlns:soap set to
        /// the 1.2 URI gives Envelope12; with no match it throws.
        /// </summary>
        private static SoapNS GetSoapNamespace(XmlDocument doc)
        {
            foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
            {
                if (attr.InnerText == nsDict[SoapNS.Envelope11])
                {
                    return SoapNS.Envelope11;
                }
                else if (attr.InnerText == nsDict[SoapNS.Envelope12])
                {
                    return SoapNS.Envelope12;
                }
            }

            throw new HandledException("Nie wykryto wersji SOAP w zadanej kopercie.");
        }

        /// <summary>
        /// Modifies the caller's XmlDocument in place and returns its OuterXml. The certificate
        /// must carry a private key, which becomes the signing key; a null document or certificate
        /// is rejected before anything is changed.
        /// </summary>
        public static string SignEnvelopeMsg(XmlDocument doc, X509Certificate2 certToSign, string signRefId1, string signRefId2, int addTimestampMinutes)
        {
            if (doc == null)
            {
                throw new HandledException("Brak lub pusta koperta do podpisu.");
            }

            if (certToSign == null)
            {
                throw new HandledException("Brak certyfikatu do podpisu.");
            }

            if (!certToSign.HasPrivateKey)
            {
                throw new HandledException("Brak klucza prywatnego w przesłanym certyfikacie.");
            }

            // Throws when no envelope namespace declaration is found, still before the document is
            // touched.
            SoapNS soapNamespace = GetSoapNamespace(doc);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            RegisterNamespaces(nsmgr, soapNamespace);

            // An XmlNodeList index past the end yields null, which is how a missing Header is
            // detected; if Body is missing too, InsertBefore with a null reference appends the new
            // Header at the end of the root.
            XmlElement headerElement = (XmlElement)doc.GetElementsByTagName("Header", nsDict[soapNamespace])[0];
            XmlElement bodyElement = (XmlElement)doc.GetElementsByTagName("Body", nsDict[soapNamespace])[0];

            if (headerElement == null)
            {
                headerElement = CreateElement(doc, "Header", soapNamespace);
                doc.DocumentElement.InsertBefore(headerElement, bodyElement);
                logger.WriteInfo("Dodanie elementu soap:header");
            }

            // Security is marked mustUnderstand="1" with the attribute in the envelope's own
            // namespace, then placed as the first Header child ahead of any existing header
            // entries.
            XmlElement secElement = CreateElement(doc, "Security", SoapNS.Security);
            XmlAttribute secAttr = CreateAttribute(doc, "mustUnderstand", soapNamespace);
            secAttr.InnerText = "1";
            secElement.Attributes.Append(secAttr);
            if (headerElement.HasChildNodes)
            {
                headerElement.InsertBefore(secElement, headerElement.FirstChild);
            }
            else
            {
                headerElement.AppendChild(secElement);
            }

            string timestampId = null;
            // Zero or negative minutes skip both the Timestamp and its reference; for 5, Expires
            // is Created plus five minutes, both in UTC with milliseconds and a literal Z.
            if (addTimestampMinutes > 0)
            {
                XmlElement timestampElement = CreateElement(doc, "Timestamp", SoapNS.SecurityUtils);
                XmlAttribute timestampAttr = CreateAttribute(doc, "Id", SoapNS.SecurityUtils);
                // Each generated id is a prefix plus a GUID in 'N' format, 32 hex digits without
                // hyphens, so ids are unique per call and need no escaping inside a '#' URI.
                timestampId = "TS-" + Guid.NewGuid().ToString("N");
                timestampAttr.InnerText = timestampId;
                timestampElement.Attributes.Append(timestampAttr);

                XmlElement createdElement = CreateElement(doc, "Created", SoapNS.SecurityUtils);
                XmlElement expiresElement = CreateElement(doc, "Expires", SoapNS.SecurityUtils);
                timestampElement.AppendChild(createdElement);
                timestampElement.AppendChild(expiresElement);
                DateTime utcNow = DateTime.UtcNow;
                createdElement.InnerText = utcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                expiresElement.InnerText = utcNow.AddMinutes(addTimestampMinutes).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                secElement.AppendChild(timestampElement);
            }

            // Receives the qualified id attribute name wsu:Id and the namespace manager filled
            // above.
            SignedXmlNs signedXml = new SignedXmlNs(doc, $"{nsPrefixDict[SoapNS.SecurityUtils]}:Id", nsmgr);
            signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString("N");
            signedXml.SigningKey = certToSign.PrivateKey;

            // KeyInfo holds a wsse:SecurityTokenReference whose Reference URI is '#' plus
            // binaryTokenId; the BinarySecurityToken with that same Id is only created after
            // signing, so the id has to be fixed here first.
            KeyInfoNode node = new KeyInfoNode();
            string binaryTokenId = "X509-" + Guid.NewGuid().ToString("N");
            XmlElement secTokenRef = CreateElement(doc, "SecurityTokenReference", SoapNS.Security);
            XmlAttribute secTokenAttr = CreateAttribute(doc, "Id", SoapNS.SecurityUtils);
            secTokenAttr.InnerText = "STR-" + Guid.NewGuid().ToString("N");
            secTokenRef.Attributes.Append(secTokenAttr);
            XmlElement referenceEl = CreateElement(doc, "Reference", SoapNS.Security);
            XmlAttribute valueTypeAttr = doc.CreateAttribute("ValueType");
            valueTypeAttr.InnerText = @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            referenceEl.Attributes.Append(valueTypeAttr);
            XmlAttribute uriAttr = doc.CreateAttribute("URI");
            uriAttr.InnerText = "#" + binaryTokenId;
            referenceEl.Attributes.Append(uriAttr);
            secTokenRef.AppendChild(referenceEl);
            node.LoadXml(secTokenRef);

            KeyInfo info = new KeyInfo();
            info.Id = "KI-" + Guid.NewGuid().ToString("N");
            info.AddClause(node);
            signedXml.KeyInfo = info;

            // Checked only after the Header and Security changes, so when this throws the caller's
            // document already contains them.
            if (string.IsNullOrEmpty(signRefId1))
            {
                throw new HandledException("Brak elementu podpisu.");
            }

            // Each reference points at '#id' with a SHA-1 digest and exclusive canonicalization;
            // signRefId1 is always added, signRefId2 only when non-empty and the timestamp only
            // when one was created, so with both ids and minutes above zero there are three
            // references.
            Reference r1 = new Reference();
            r1.Uri = "#" + signRefId1;
            r1.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            r1.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(r1);

            if (!string.IsNullOrEmpty(signRefId2))
            {
                Reference r2 = new Reference();
                r2.Uri = "#" + signRefId2;
                r2.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                r2.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(r2);
            }

            if (!string.IsNullOrEmpty(timestampId))
            {
                Reference r3 = new Reference();
                r3.Uri = "#" + timestampId;
                r3.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                r3.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(r3);
            }

            // Exclusive canonicalization for SignedInfo and the RSA-SHA1 signature method.
            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

            logger.WriteInfo("Przeliczanie podpisu");
            signedXml.ComputeSignature();
            XmlElement sigEl = signedXml.GetXml();
            signedXml.ComputeSignature();
            logger.WriteInfo("Przeliczono podpis");

            // BinarySecurityToken carries the certificate's raw DER bytes as Base64 and takes the
            // Id that the KeyInfo reference already points to.
            XmlElement bstEl = CreateElement(doc, "BinarySecurityToken", SoapNS.Security);
            XmlAttribute bstIdAttr = CreateAttribute(doc, "Id", SoapNS.SecurityUtils);
            bstIdAttr.InnerText = binaryTokenId;
            bstEl.Attributes.Append(bstIdAttr);
            valueTypeAttr = doc.CreateAttribute("ValueType");
            valueTypeAttr.InnerText = @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            bstEl.Attributes.Append(valueTypeAttr);
            XmlAttribute encodingTypeAttr = doc.CreateAttribute("EncodingType");
            encodingTypeAttr.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
            bstEl.Attributes.Append(encodingTypeAttr);

            bstEl.InnerText = Convert.ToBase64String(certToSign.GetRawCertData());
            // Security children end up in the order Timestamp when present, BinarySecurityToken,
            // Signature, with the token and signature appended only after signing.
            secElement.AppendChild(bstEl);

            logger.WriteInfo("Utworzono i dodano element BinarySecurityToken");

            secElement.AppendChild(sigEl);
            logger.WriteInfo("Dodano podpis do dokumentu");

            return doc.OuterXml;
        }

        /// <summary>
        /// Sends one POST and returns the whole response body read as text. SecurityProtocol is a
        /// process-wide static setting, so the value chosen here, TLS 1.2 when none is given, also
        /// applies to other requests in the process.
        /// </summary>
        private static string CallWebService(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType? protocolVersion = null, bool skipServerCertificateValidation = false, bool debugMode = false)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);

            ServicePointManager.SecurityProtocol = protocolVersion ?? SecurityProtocolType.Tls12;

            if (skipServerCertificateValidation)
            {
                request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                    (sender, certificate, chain, policyErrors) => true);

                logger.WriteInfo("Pominięto weryfikację certyfikatu serwera");
            }

            // SOAP 1.2 carries the action inside the Content-Type; any other version uses a quoted
            // SOAPAction header, so action urn:x becomes SOAPAction: "urn:x".
            if (soapVersion == SoapVersion.Soap12)
            {
                request.ContentType = $"application/soap+xml;charset=UTF-8;action=\"{soapAction}\"";
            }
            else
            {
                request.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
                request.ContentType = "text/xml;charset=UTF-8";
            }

            request.Method = "POST";
            // The same value, in milliseconds, limits the request as a whole and each read or
            // write on its streams.
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            if (cert != null)
            {
                request.ClientCertificates.Add(cert);
            }


            logger.WriteInfo($"Użycie wersji SOAP: {soapVersion}");
            logger.WriteInfo($"Użycie protokołu: {ServicePointManager.SecurityProtocol}");

            // The envelope is sent as UTF-8 to match the charset declared in the Content-Type.
            byte[] bytes = Encoding.UTF8.GetBytes(envelope);

            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(bytes, 0, bytes.Length);
            }

            logger.WriteInfo("Wysłanie żądania pod adres: " + uri + ", zawartość: " + Environment.NewLine + envelope);

            // GetResponse throws WebException for non-success HTTP statuses, so this path reads
            // only successful responses; Send deals with the error body.
            using (var response = request.GetResponse())
            {
                logger.WriteInfo($"Nagłówki żądania: {Environment.NewLine}{request.Headers}");
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{response.Headers}");
                    var value = reader.ReadToEnd();
                    logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + value);
                    return value;
                }
            }
        }

        /// <summary>
        /// Repeats the identical call once when the first attempt fails with SecureChannelFailure;
        /// a second failure, and any other exception, reaches the caller.
        /// </summary>
        private static string CallWebServiceWithResendIfTlsFailed(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType? protocolVersion = null, bool skipServerCertificateValidation = false, bool debugMode = false)
        {
            try
            {
                return CallWebService(envelope, soapAction, soapVersion, cert, uri, timeout, protocolVersion, skipServerCertificateValidation, debugMode);
            }
            catch (Exception e) when (e is WebException we && we.Status == WebExceptionStatus.SecureChannelFailure)
            {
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
        public static bool Send(string envelope, string soapAction, SoapVersion soapVersion, X509Certificate2 cert, string uri, int timeout, SecurityProtocolType protocolVersion, bool skipServerCertificateValidation, bool debugMode, ref string errorDesc, ref string plainResult)
        {
            try
            {
                // Success returns true with plainResult set; every failure below returns false
                // with errorDesc replaced.
                plainResult = CallWebServiceWithResendIfTlsFailed(envelope, soapAction, soapVersion, cert, uri, timeout, (SecurityProtocolType?)protocolVersion, skipServerCertificateValidation, debugMode);
                return true;
            }
            catch (UriFormatException)
            {
                errorDesc = "Nieprawidłowy adres usługi.";
            }
            catch (WebException wEx)
            {
                // ProtocolError means the server answered with an error HTTP status; its body,
                // such as a SOAP fault sent with status 500, is copied to plainResult when
                // Utils.HasValue accepts it, so it can then be parsed with GetSoapFault.
                if (wEx.Status == WebExceptionStatus.ProtocolError)
                {
                    if (wEx.Response != null && wEx.Response is HttpWebResponse)
                    {
                        HttpWebResponse response = (wEx.Response as HttpWebResponse);

                        logger.WriteInfo($"Serwer zwrócił kod HTTP: {(int)response.StatusCode}");

                        errorDesc = $"Wystąpił błąd komunikacji o kodzie HTTP: {(int)response.StatusCode}";

                        try
                        {
                            using (var reader = new System.IO.StreamReader(wEx.Response.GetResponseStream()))
                            {
                                logger.WriteInfo($"Nagłówki odpowiedzi: {Environment.NewLine}{response.Headers}");
                                var value = reader.ReadToEnd();
                                logger.WriteInfo("Zawartość odpowiedzi: " + Environment.NewLine + value);

                                if (Utils.HasValue(value, true))
                                {
                                    plainResult = value;
                                }
                            }

                        }
                        catch (Exception exp)
                        {
                            // A failed body read keeps the HTTP status message and appends the
                            // read error to it.
                            errorDesc += $" Nie udało się dokonać odczytu odpowiedzi z powodu błędu: '{exp}'.";
                        }
                    }
                    else
                    {
                        errorDesc = "Wystąpił błąd protokołu komunikacji.";
                    }
                }
                else
                {
                    logger.WriteInfo($"Status wyjątku błędu komunikacyjnego: {wEx.Status}");
                    // Known statuses map to fixed messages; any other status falls to the default,
                    // which puts the status name into the text.
                    switch (wEx.Status)
                    {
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
                            errorDesc = $"Wystąpił błąd komunikacji typu: '{wEx.Status}'.";
                            break;
                    }
                }
            }
            catch (Exception generalEx)
            {
                // Any other exception contributes only its Message.
                errorDesc = "Wystąpił błąd podczas komunikacji: '" + generalEx.Message + "'.";
            }
            return false;
        }
    }
}
