/*
 * Checks the P1 exports. The SOAP envelope from ExportKRN.SignKRN is taken apart, and both of its
 * signatures and the Body digest are checked. ExportP1.DownloadToken runs against a local token
 * server and ExportP1EDM.SendATNALog against a local TLS syslog receiver. Both servers come from
 * P1Endpoints.Program on their own ports, share ServerCertificate, and are stopped in finally
 * blocks so a failing assertion leaves no port bound. Calls authenticate with
 * UniversalSignTests.P12 and password haslo, except where a wrong password is the case under test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using dorleNor.Common.Library.Data;
using dorleNor.Common.Library.Exports;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class P1Tests
    {
        /// <summary>
        /// Namespace of the wsu:Id attribute that the Body reference points to.
        /// </summary>
        private const string WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>
        /// A server certificate for localhost, trusted by Mono (cert-sync) as the client code requires.
        /// </summary>
        internal static readonly Lazy<X509Certificate2> ServerCertificate = new Lazy<X509Certificate2>(() =>
        {
            var pair = CertificateTests.TlsPair("CN=localhost,O=" + Guid.NewGuid());
            string path = Path.GetTempFileName();
            File.WriteAllText(path, pair.certificate);
            // cert-sync adds the certificate to the user's trust store so the client's TLS checks
            // accept the localhost servers; Lazy makes this happen once for both servers.
            Process.Start(new ProcessStartInfo("cert-sync", "--user " + path) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            return new X509Certificate2(Convert.FromBase64String(CertificateTests.P12(pair, "srv")), "srv", X509KeyStorageFlags.Exportable);
        });

        [Theory]
        [InlineData("<ns2:ZapisEpizodowRequest xmlns:ns2=\"http://pib.nio.pl/uslugi/epizody\"><ns2:epizod>1</ns2:epizod></ns2:ZapisEpizodowRequest>")]
        [InlineData("<e:ZapisEpizodowRequest xmlns:e=\"http://pib.nio.pl/uslugi/epizody\"><e:epizod>2</e:epizod></e:ZapisEpizodowRequest>")]
        public void SignKRN_GivesEnvelopeWhoseSignaturesVerify(string document)
        {
            // The argument 7 becomes the SAML assertion's validity window: NotOnOrAfter minus
            // NotBefore must be exactly seven minutes.
            Assert.True(ExportKRN.SignKRN(document, UniversalSignTests.P12.Value, "haslo", 7, out string errorDesc, out string soap), errorDesc);
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.LoadXml(soap);
            var conditions = (XmlElement)envelope.GetElementsByTagName("Conditions", "urn:oasis:names:tc:SAML:2.0:assertion")[0];
            Assert.Equal(TimeSpan.FromMinutes(7), DateTime.Parse(conditions.GetAttribute("NotOnOrAfter")) - DateTime.Parse(conditions.GetAttribute("NotBefore")));
            // Both signatures are checked against the certificate carried in the envelope's
            // BinarySecurityToken.
            var certificate = new X509Certificate2(Convert.FromBase64String(envelope.GetElementsByTagName("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")[0].InnerText));
            var signatures = envelope.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // In document order the first is the assertion's signature and the second the message
            // signature.
            Assert.Equal(2, signatures.Count);

            // The SAML assertion's own enveloped signature.
            var assertionSignature = new SignedXmlWithIdKrn(envelope);
            assertionSignature.LoadXml((XmlElement)signatures[0]);
            // true checks the signature value only, without building a certificate chain.
            Assert.True(assertionSignature.CheckSignature(certificate, true));

            // The message signature: SignedXml cannot load its STR-Transform parameters, so its
            // SignedInfo is canonicalized as declared and checked against SignatureValue, and the
            // Body digest is recomputed.
            var message = (XmlElement)signatures[1];
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            signedInfo.LoadXml(message["SignedInfo", SignedXml.XmlDsigNamespaceUrl].OuterXml);
            // The test document's first prefix: <ns2:... gives ns2 and <e:... gives e.
            string prefix = document.Substring(1, document.IndexOf(':') - 1);
            // Taken out of the envelope, SignedInfo no longer has these namespaces in scope. They
            // are declared again so that exclusive canonicalization with the inclusive prefix list
            // renders them as it did in place.
            signedInfo.DocumentElement.SetAttribute("xmlns:" + prefix, "http://pib.nio.pl/uslugi/epizody");
            signedInfo.DocumentElement.SetAttribute("xmlns:soap", "http://schemas.xmlsoap.org/soap/envelope/");
            var c14n = new XmlDsigExcC14NTransform(prefix + " soap");
            c14n.LoadInput(signedInfo);
            byte[] canonical = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
            byte[] signatureValue = Convert.FromBase64String(message["SignatureValue", SignedXml.XmlDsigNamespaceUrl].InnerText);
            // RSA with SHA-1 and PKCS#1 v1.5 padding over the canonical bytes.
            Assert.True(certificate.GetRSAPublicKey().VerifyData(canonical, signatureValue, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            var body = (XmlElement)envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0];
            // A throwaway key only lets ComputeSignature run so the Body reference digest gets
            // computed; the signature it produces is not used.
            var digest = new SignedXmlWithIdKrn(envelope) { SigningKey = RSA.Create() };
            var bodyReference = new Reference("#" + body.GetAttribute("Id", WSU)) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            bodyReference.AddTransform(new XmlDsigExcC14NTransform(prefix));
            digest.AddReference(bodyReference);
            digest.ComputeSignature();
            // The recomputed digest must appear verbatim, with the ds prefix, in the envelope
            // text.
            Assert.Contains("<ds:DigestValue>" + Convert.ToBase64String(bodyReference.DigestValue) + "</ds:DigestValue>", soap);

            // A second element with the Body's wsu:Id makes the reference ambiguous: it resolves to neither.
            body.ParentNode.AppendChild(body.CloneNode(true));
            Assert.Null(new SignedXmlWithIdKrn(envelope).GetIdElement(envelope, body.GetAttribute("Id", WSU)));

            // Plain text instead of XML makes SignKRN return false with a message starting with
            // the fixed text.
            Assert.False(ExportKRN.SignKRN("ZapisEpizodowRequest", UniversalSignTests.P12.Value, "haslo", 5, out errorDesc, out soap));
            Assert.StartsWith("Wystąpił błąd podczas podpisu wiadomości do eKRN", errorDesc);
        }

        [Fact]
        public void DownloadToken_ReturnsTokenForEachUser_AndListsWrongParameters()
        {
            var listener = P1Endpoints.Program.StartTokenServer(18444, ServerCertificate.Value);
            try
            {
                string p12 = UniversalSignTests.P12.Value;
                foreach (var user in new[] { "12345678901", "98765432109" })
                {
                    // 30 is the token lifetime in minutes: the returned expirationTime must fall
                    // within a minute of now plus 30.
                    Assert.True(ExportP1.DownloadToken("https://localhost:18444/token", p12, "haslo", p12, "haslo", "urn:p1", "urn:oid:1.2.3", "", 30,
                        user, "", "LEKARZ", "TREAT", "", "", "", "", 10000, out string errorDesc, out string token, out string expirationTime), errorDesc);
                    // Jose.JWT.Payload decodes the payload without verifying it; the sub claim
                    // must be the user the token was requested for.
                    Assert.Contains("\"sub\":\"" + user + "\"", Jose.JWT.Payload(token));
                    Assert.InRange(DateTime.Parse(expirationTime), DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(31));
                }

                // An empty uri and a lifetime of 61 are both reported in one message, which gives
                // the allowed range 1 to 60.
                Assert.False(ExportP1.DownloadToken("", p12, "haslo", p12, "haslo", "urn:p1", "urn:oid:1.2.3", "", 61,
                    "1", "", "LEKARZ", "", "", "", "", "", 10000, out string error, out _, out _));
                Assert.Equal("Nieprawidłowa wartość parametrów: uri, exp (dozwolone wartości od 1 do 60)", error);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SendATNALog_DeliversMessages_AndReportsWrongPassword()
        {
            var listener = P1Endpoints.Program.StartSysLogReceiver(18514, ServerCertificate.Value);
            try
            {
                foreach (var message in new[] { "<85>1 2026-12-25T10:00:00Z host app - - - pierwszy", "<86>1 2026-12-25T10:00:01Z host app - - - drugi komunikat ATNA" })
                {
                    // The receiver answers ACK with the UTF-8 byte count it received, so the check
                    // shows that the whole message arrived, for both a short and a longer one.
                    Assert.True(ExportP1EDM.SendATNALog("localhost", 18514, UniversalSignTests.P12.Value, "haslo", 10000, message, out string errorDesc, out string response), errorDesc);
                    Assert.Equal("ACK " + System.Text.Encoding.UTF8.GetByteCount(message), response);
                }

                // The wrong certificate password zle is reported as an error reading the
                // certificate.
                Assert.False(ExportP1EDM.SendATNALog("localhost", 18514, UniversalSignTests.P12.Value, "zle", 10000, "x", out string error, out _));
                Assert.StartsWith("Błąd odczytu certyfikatu", error);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
