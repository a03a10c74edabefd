// Stand-in for the receiving SOAP web service that ExportSOAP.SendEnvelope posts to. It listens on
// this machine (prefix from the command line, e.g. http://localhost:8089/soap/), checks the
// WS-Security signature (against the BinarySecurityToken certificate) and the timestamp of each
// request, and answers with a SOAP response built from the request, or with a SOAP fault (HTTP 500)
// when the check fails.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace SoapEndpoint
{
    public static class Program
    {
        private const string WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string SOAP12 = "http://www.w3.org/2003/05/soap-envelope";

        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix)
        {
            return Stubs.StubServer.StartHttp(prefix, Answer);
        }

        private static void Answer(HttpListenerContext context)
        {
            string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            // In SOAP 1.2 the action is the action parameter of the Content-Type; here the whole
            // Content-Type value stands in for it.
            string soapAction = context.Request.Headers["SOAPAction"]?.Trim('"') ?? context.Request.ContentType;
            var document = new XmlDocument { PreserveWhitespace = true };
            string soapNs = null, error, response;
            try
            {
                document.LoadXml(request);
                soapNs = document.DocumentElement.NamespaceURI;
                error = Check(document);
            }
            catch (Exception ex)
            {
                error = "Nieprawidłowe żądanie: " + ex.Message;
            }

            soapNs = soapNs ?? "http://schemas.xmlsoap.org/soap/envelope/";
            if (error == null)
            {
                var body = document.GetElementsByTagName("Body", soapNs)[0];
                var operation = body?.SelectSingleNode("*") as XmlElement;
                response = $"<Odpowiedz><Akcja>{SecurityElement(soapAction)}</Akcja><Operacja>{operation?.LocalName}</Operacja><Tresc>{SecurityElement(operation?.InnerText)}</Tresc></Odpowiedz>";
            }
            else
            {
                context.Response.StatusCode = 500;
                response = soapNs == SOAP12
                    ? $"<soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pl\">{SecurityElement(error)}</soap:Text></soap:Reason></soap:Fault>"
                    : $"<soap:Fault><faultcode>soap:Client</faultcode><faultstring>{SecurityElement(error)}</faultstring></soap:Fault>";
            }

            byte[] bytes = Encoding.UTF8.GetBytes($"<soap:Envelope xmlns:soap=\"{soapNs}\"><soap:Body>{response}</soap:Body></soap:Envelope>");
            context.Response.ContentType = (soapNs == SOAP12 ? "application/soap+xml" : "text/xml") + ";charset=UTF-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Null when the signature and the timestamp are good, else the reason.
        /// </summary>
        private static string Check(XmlDocument document)
        {
            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("wsse", WSSE);
            ns.AddNamespace("wsu", WSU);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            if (!(document.SelectSingleNode("//wsse:Security/ds:Signature", ns) is XmlElement signature))
            {
                return "Brak podpisu WS-Security.";
            }

            var token = document.SelectSingleNode("//wsse:Security/wsse:BinarySecurityToken", ns);
            if (token == null)
            {
                return "Brak certyfikatu (BinarySecurityToken).";
            }

            var certificate = new X509Certificate2(Convert.FromBase64String(token.InnerText));
            var signedXml = new WsuSignedXml(document, ns);
            signedXml.LoadXml(signature);
            if (!signedXml.CheckSignature(certificate.PublicKey.Key))
            {
                return "Podpis WS-Security nie jest poprawny.";
            }

            var expires = document.SelectSingleNode("//wsse:Security/wsu:Timestamp/wsu:Expires", ns);
            if (expires != null && XmlConvert.ToDateTime(expires.InnerText, XmlDateTimeSerializationMode.Utc) < DateTime.UtcNow)
            {
                return "Znacznik czasu wygasł.";
            }

            return null;
        }

        private static string SecurityElement(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }

        /// <summary>
        /// Resolves the signature's references by wsu:Id.
        /// </summary>
        private class WsuSignedXml : SignedXml
        {
            private readonly XmlNamespaceManager ns;

            public WsuSignedXml(XmlDocument document, XmlNamespaceManager ns) : base(document)
            {
                this.ns = ns;
            }

            /// <summary>
            /// The base SignedXml.GetIdElement matches unqualified Id, id or ID attributes; this
            /// override matches only wsu:Id, so references to elements with just a plain Id do not
            /// resolve.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return document.SelectSingleNode($"//*[@wsu:Id='{idValue}']", ns) as XmlElement;
            }
        }
    }
}
