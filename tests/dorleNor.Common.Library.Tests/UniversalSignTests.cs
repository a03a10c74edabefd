/*
 * Holds the signing fixtures that the other test classes share, and tests UniversalSign. P12
 * builds one PKCS#12 bundle on first use from CertificateTests helpers. Verifies and Load are
 * reused by the PZ, SOAP, SimplySign and token tests. The tests here sign with several hash
 * settings, return only the signature element, report a wrong password, and sign an XPath-selected
 * node taken from a file or from a string.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class UniversalSignTests
    {
        /// <summary>
        /// Lazy, so the key pair and bundle are made once per run. Every caller pairs this bundle
        /// with the "haslo" password.
        /// </summary>
        internal static readonly Lazy<string> P12 = new Lazy<string>(() => CertificateTests.P12(CertificateTests.TlsPair("CN=Jan Kowalski,O=dorleNor"), "haslo"));

        /// <summary>
        /// Checks every signature with the framework's SignedXml and the certificate from KeyInfo.
        /// </summary>
        internal static bool Verifies(XmlDocument document)
        {
            // Gathers every ds:Signature element, so a document carrying more than one has each of
            // them checked.
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // A document with no signature fails the test instead of passing trivially.
            Assert.NotEqual(0, signatures.Count);
            foreach (XmlElement signature in signatures)
            {
                // Binds SignedXml to the whole document so references by id resolve against it.
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signature);
                // Takes the first X509Certificate inside this signature. Passing true to
                // CheckSignature checks only the cryptographic signature, not the certificate
                // chain.
                var certificate = new X509Certificate2(Convert.FromBase64String(signature.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
                if (!signedXml.CheckSignature(certificate, true))
                {
                    // One failing signature fails the whole document.
                    return false;
                }
            }

            return true;
        }

        internal static XmlDocument Load(string xml)
        {
            // Whitespace is preserved because it is part of the signed content.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Each hash setting must produce a signature that verifies, and tampering must break it.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(256)]
        [InlineData(384)]
        [InlineData(512)]
        public void UniversalSignDocExport_SignsVerifiably_AndTamperingBreaksIt(int shaHash)
        {
            Assert.True(UniversalSign.UniversalSignDocExport("<faktura xmlns=\"urn:f\"><kwota>100</kwota></faktura>", P12.Value, "haslo", true, false, shaHash, out string errorDesc, out string xml), errorDesc);
            var document = Load(xml);
            Assert.True(Verifies(document));
            // The output must carry a SigningCertificate element in the ETSI XAdES 1.3.2
            // namespace.
            Assert.NotNull(document.GetElementsByTagName("SigningCertificate", "http://uri.etsi.org/01903/v1.3.2#")[0]);

            // Edits the amount in the parsed document after signing, which must make Verifies
            // return false.
            document.GetElementsByTagName("kwota", "urn:f")[0].InnerText = "999";
            Assert.False(Verifies(document));
        }

        [Fact]
        public void UniversalSignDocExport_ReturnOnlyDigitalSign_ReturnsSignatureElement()
        {
            // With the second flag set, the output root is the Signature element itself.
            Assert.True(UniversalSign.UniversalSignDocExport("<a>tekst</a>", P12.Value, "haslo", false, true, 256, out string errorDesc, out string xml), errorDesc);
            Assert.Equal("Signature", Load(xml).DocumentElement.LocalName);
        }

        [Fact]
        public void UniversalSignDocExport_WrongPassword_ReturnsCertificateError()
        {
            // On failure the xml output stays null and the message names the certificate read.
            Assert.False(UniversalSign.UniversalSignDocExport("<a/>", P12.Value, "zle", true, false, 256, out string errorDesc, out string xml));
            Assert.StartsWith("Błąd odczytu certyfikatu", errorDesc);
            Assert.Null(xml);
        }

        [Fact]
        public void UniversalSignXMLExport_WritesSignedXPathNode()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<root><a>1</a><b><c>2</c></b></root>");

            Assert.True(UniversalSign.UniversalSignXMLExport(source, target, "/root/b", P12.Value, "haslo", 256, out string errorDesc), errorDesc);
            var document = Load(File.ReadAllText(target));
            Assert.Equal("b", document.DocumentElement.Name);
            Assert.True(Verifies(document));

            // A source path that does not exist gives its own message.
            Assert.False(UniversalSign.UniversalSignXMLExport(source + ".brak", target, "/root/b", P12.Value, "haslo", 256, out errorDesc));
            Assert.Equal("Nieprawidłowa ścieżka do pliku XML do podpisu.", errorDesc);
        }

        /// <summary>
        /// Covers a valid path, a well-formed path that selects nothing, and a malformed path. A
        /// null expected error means success.
        /// </summary>
        [Theory]
        [InlineData("/root/a", null)]
        [InlineData("/root/zzz", "Zły XPath.")]
        [InlineData("/root/[", "Niepoprawny XPath.")]
        public void UniversalSignDocXPathExport_SignsSelectedNodeOrReportsXPath(string xpath, string expectedError)
        {
            // Hash setting 512 is used here. On success the result's root is the selected element
            // a.
            bool result = UniversalSign.UniversalSignDocXPathExport("<root><a x=\"1\">1</a><b/></root>", xpath, P12.Value, "haslo", true, 512, out string errorDesc, out string xml);

            Assert.Equal(expectedError == null, result);
            if (expectedError == null)
            {
                var document = Load(xml);
                Assert.Equal("a", document.DocumentElement.Name);
                Assert.True(Verifies(document));
            }
            else
            {
                Assert.Equal(expectedError, errorDesc);
            }
        }
    }
}
