// Stand-in for the trusted-profile (Profil Zaufany) signing services that ExportPZ calls: a SOAP
// server on this machine (prefix from the command line, e.g. http://localhost:18800/) answering
// tpSigning (addDocumentToSigning, getSignedDocument, verifySignedDocument) and tpMultisign
// (initRequest, addDocumentToRequest, getSignedDocument). It keeps the added documents, returns a
// URL for each, and gives a document back signed (XAdES) with a test certificate it makes, with the
// test person's data (DaneZPOsobyFizycznej) inside; verifySignedDocument checks signatures for real.
// Point the library at it with <AdresUslugPZ>http://localhost:18800/pz-services</AdresUslugPZ>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using dorleNor.Common.Library;

namespace PZEndpoint
{
    public class TrustedProfile
    {
        /// <summary>
        /// Every signed document gets this same fixed person, whoever would sign it on the real
        /// service.
        /// </summary>
        private const string Person = "<ppZP:DaneZPOsobyFizycznej xmlns:ppZP=\"http://crd.gov.pl/xml/schematy/ppzp/\" xmlns:os=\"http://crd.gov.pl/xml/schematy/osoba/2009/03/06/\">"
            + "<ppZP:IdKontaUzytkownikaEpuap>jan.kowalski</ppZP:IdKontaUzytkownikaEpuap><os:Imie>Jan</os:Imie><os:Nazwisko>Kowalski</os:Nazwisko>"
            + "<os:PESEL>44051401359</os:PESEL></ppZP:DaneZPOsobyFizycznej>";

        private readonly HttpListener listener;
        private readonly string prefix;
        private readonly string p12;
        private readonly Dictionary<string, string> documents = new Dictionary<string, string>();

        public static void Main(string[] args)
        {
            new TrustedProfile(args[0]);
            Console.WriteLine("Profil Zaufany stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public TrustedProfile(string prefix)
        {
            this.prefix = prefix;
            ExportCertificate.GenerateTLSKeyPair(2048, 30, "CN=Profil Zaufany (test),O=dorleNor", out _, out string key, out string certificate);
            ExportCertificate.GenerateP12(key, "pz", certificate, "pz", certificate, "", out _, out p12);
            listener = Stubs.StubServer.StartHttp(prefix, Answer);
        }

        public void Stop() => listener.Stop();

        private void Answer(HttpListenerContext context)
        {
            string action = context.Request.Headers["SOAPAction"]?.Trim('"');
            var request = new XmlDocument();
            request.Load(context.Request.InputStream);
            var operation = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].SelectSingleNode("*");
            string Field(string name) => operation.SelectSingleNode(name)?.InnerText;
            bool multisign = context.Request.Url.AbsolutePath.EndsWith("tpMultisign");
            string result, fault = null;
            lock (documents)
            {
                switch (action)
                {
                    case "addDocumentToSigning":
                        // The returned URL is only a key into the stored documents, and nothing is
                        // served at it; getSignedDocument signs at once, with no user opening the
                        // URL and confirming with a trusted profile, as the real service requires.
                        result = $"{prefix}podpis/{documents.Count + 1}";
                        documents[result] = Decode(Field("doc"));
                        break;
                    case "initRequest":
                        result = $"{prefix}wiele/{documents.Count + 1}";
                        documents[result] = null;
                        break;
                    case "addDocumentToRequest":
                        result = null;
                        documents[Field("requestUrl") + "#" + Field("requestWideId")] = Decode(Field("unsignedContent"));
                        break;
                    case "getSignedDocument":
                        string id = multisign ? Field("requestUrl") + "#" + Field("requestWideId") : Field("id");
                        result = documents.TryGetValue(id ?? "", out string document) && document != null ? Sign(document) : null;
                        fault = result == null ? "Nie znaleziono dokumentu: " + id : null;
                        break;
                    case "verifySignedDocument":
                        result = $"<VerificationResult><ValidSignature>{Verify(Decode(Field("document"))).ToString().ToLower()}</ValidSignature></VerificationResult>";
                        break;
                    default:
                        result = null;
                        fault = "Nieznana operacja: " + action;
                        break;
                }
            }

            string body = fault != null
                ? $"<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>{SecurityElement.Escape(fault)}</faultstring></soapenv:Fault>"
                : $"<{action}Response>" + (result == null ? "" : $"<{action}Return>{SecurityElement.Escape(result)}</{action}Return>") + $"</{action}Response>";
            byte[] bytes = Encoding.UTF8.GetBytes($"<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>{body}</soapenv:Body></soapenv:Envelope>");
            context.Response.StatusCode = fault != null ? 500 : 200;
            context.Response.ContentType = "text/xml;charset=UTF-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The XML document sent as Base64; one that is not XML fails the request.
        /// </summary>
        private static string Decode(string base64)
        {
            string document = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            new XmlDocument().LoadXml(document);
            return document;
        }

        /// <summary>
        /// The document with the person's data added, signed (XAdES) with the test certificate, as Base64.
        /// </summary>
        private string Sign(string document)
        {
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(document);
            var person = new XmlDocument();
            person.LoadXml(Person);
            xml.DocumentElement.AppendChild(xml.ImportNode(person.DocumentElement, true));
            UniversalSign.UniversalSignDocExport(xml.OuterXml, p12, "pz", false, false, 256, out string errorDesc, out string signed);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(signed ?? throw new InvalidOperationException(errorDesc)));
        }

        private static bool Verify(string document)
        {
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(document);
            var signatures = xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            foreach (XmlElement signature in signatures)
            {
                var signedXml = new SignedXml(xml);
                signedXml.LoadXml(signature);
                var certificate = new X509Certificate2(Convert.FromBase64String(signature.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
                if (!signedXml.CheckSignature(certificate, true))
                {
                    return false;
                }
            }

            return signatures.Count > 0;
        }
    }
}
