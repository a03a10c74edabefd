/*
 * Exercises the ExportPZ signing exports end to end against an HTTP endpoint that is set up
 * in-process. The lazy Service value sets Config.Instance.AdresUslugPZ and constructs
 * PZEndpoint.TrustedProfile the first time it is read. Each test reads it, directly or through
 * SignAndGet, before calling an export. Signing is a two-step round trip: a sign export returns a
 * URL under the local endpoint, and a get export fetches the signed XML from that URL. Results are
 * checked for content and with UniversalSignTests.Verifies, using the PKCS#12 bundle shared from
 * UniversalSignTests.
 */
using System;
using System.Xml;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// Runs the trusted-profile exports against the stand-in service, pointed at by the AdresUslugPZ setting.
    /// </summary>
    public class PZTests
    {
        /// <summary>
        /// Lazy&lt;bool&gt; runs the set-up once: only the first read sets the address and creates
        /// the endpoint, and later reads just return true. The default Lazy mode runs the factory
        /// once even when first reads happen concurrently.
        /// </summary>
        private static readonly Lazy<bool> Service = new Lazy<bool>(() =>
        {
            // The exports read the service address from Config.Instance, so it has to name the
            // local endpoint before any export runs.
            Config.Instance.AdresUslugPZ = "http://localhost:18801/pz-services";
            // Only the constructor call matters here. The instance is discarded.
            new PZEndpoint.TrustedProfile("http://localhost:18801/");
            return true;
        });

        /// <summary>
        /// Reuses the lazily built PKCS#12 bundle from UniversalSignTests. Its password is the
        /// "haslo" literal passed alongside it in every call below.
        /// </summary>
        private static string P12 => UniversalSignTests.P12.Value;

        /// <summary>
        /// Parses with whitespace preserved, because reformatting the signed content would change
        /// its digest and break verification. It asserts that every signature verifies and returns
        /// the document so callers can check its root.
        /// </summary>
        private static XmlDocument Signed(string xml)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            Assert.True(UniversalSignTests.Verifies(document));
            return document;
        }

        private static string SignAndGet(string document)
        {
            // Forces the endpoint set-up before the first export call.
            Assert.True(Service.Value);
            // errorDesc serves as the assertion message, so a failure shows the export's own error
            // text. The two trailing URLs are the success and error redirect addresses, and url
            // receives the address of the pending signing request.
            Assert.True(ExportPZ.PZSignDocExport(document, "informacja", false, P12, "haslo", "http://ok", "http://blad", out string errorDesc, out string url), errorDesc);
            // The returned address has to sit under the local endpoint, so the next call fetches
            // from the same server.
            Assert.StartsWith("http://localhost:18801/", url);
            // Fetches the signed document from the URL produced above, reusing errorDesc as the
            // out variable.
            Assert.True(ExportPZ.PZGetSignedDoc(url, false, P12, "haslo", out errorDesc, out string signed), errorDesc);
            return signed;
        }

        /// <summary>
        /// Two cases cover text with Polish diacritics and a default namespace. The expected
        /// fragment must appear verbatim in the signed output, so neither may be re-encoded or
        /// re-prefixed.
        /// </summary>
        [Theory]
        [InlineData("<wniosek><tresc>Proszę o wydanie</tresc></wniosek>", "Proszę o wydanie")]
        [InlineData("<deklaracja xmlns=\"urn:d\"><kwota>12</kwota></deklaracja>", "<kwota>12</kwota>")]
        public void PZSignDocExport_PZGetSignedDoc_ReturnSignedDocument(string document, string content)
        {
            string signed = SignAndGet(document);
            Assert.Contains(content, signed);
            // The verification assertion happens inside Signed, so the returned document is not
            // needed.
            Signed(signed);
        }

        [Fact]
        public void PZSignDocXPathExport_SignsSelectedNode()
        {
            Assert.True(Service.Value);
            // XPath /r/b selects the second child of r, and only that element is sent for signing.
            Assert.True(ExportPZ.PZSignDocXPathExport("<r><a>1</a><b>2</b></r>", "informacja", "/r/b", false, P12, "haslo", "http://ok", "http://blad", out string errorDesc, out string url), errorDesc);
            Assert.True(ExportPZ.PZGetSignedDoc(url, false, P12, "haslo", out errorDesc, out string signed), errorDesc);
            // A root named b shows that the result holds just the selected node, not the whole r
            // document.
            Assert.Equal("b", Signed(signed).DocumentElement.Name);
        }

        [Fact]
        public void PZSignDocsExport_PZGetSignedDocs_ReturnEachSignedDocument()
        {
            Assert.True(Service.Value);
            // The 2 after the array is the number of documents, passed alongside the array.
            Assert.True(ExportPZ.PZSignDocsExport(new[] { "<a>1</a>", "<b>2</b>" }, 2, "informacja", false, P12, "haslo", "http://ok", "http://blad", out string errorDesc, out string url), errorDesc);
            // Retrieval takes the expected count as well and reports how many documents came back
            // in count.
            Assert.True(ExportPZ.PZGetSignedDocs(url, 2, false, P12, "haslo", out errorDesc, out string[] signed, out int count), errorDesc);
            Assert.Equal(2, count);
            // Returned documents must keep the input order: a first, then b.
            Assert.Equal("a", Signed(signed[0]).DocumentElement.Name);
            Assert.Equal("b", Signed(signed[1]).DocumentElement.Name);
        }

        [Fact]
        public void PZGetUserDataExport_ReadsPersonFromSignedDocument()
        {
            string signed = SignAndGet("<a>1</a>");
            // Reads the signer's identity back out of a document signed through the endpoint.
            Assert.True(ExportPZ.PZGetUserDataExport(signed, out string login, out string firstName, out string lastName, out string pesel, out string dateOfBirth, out char gender, out string errorDesc), errorDesc);
            // A tuple comparison checks all six outputs in one assertion and shows all of them if
            // it fails.
            Assert.Equal(("jan.kowalski", "Jan", "Kowalski", "44051401359", "1944-05-14", 'M'), (login, firstName, lastName, pesel, dateOfBirth, gender));

            // A document with no signature must fail with this exact message. The discards keep
            // only errorDesc.
            Assert.False(ExportPZ.PZGetUserDataExport("<a>1</a>", out _, out _, out _, out _, out _, out _, out errorDesc));
            Assert.Equal("Niepodpisany dokument do pobrania danych osobowych", errorDesc);
        }

        [Fact]
        public void PZVerifyExport_AcceptsSignedAndRejectsTampered()
        {
            // The marker text is replaced below, so it must lie inside the signed content.
            string signed = SignAndGet("<a>oryginał</a>");
            Assert.True(ExportPZ.PZVerifyExport(signed, false, P12, "haslo", out string errorDesc), errorDesc);
            // Editing the text after signing changes the digest of the signed content, so
            // verification has to fail.
            Assert.False(ExportPZ.PZVerifyExport(signed.Replace("oryginał", "zmiana"), false, P12, "haslo", out errorDesc));
        }

        [Fact]
        public void PZSignDocExport_BadArguments_GiveOwnMessages()
        {
            Assert.True(Service.Value);
            // Each block checks one argument rule and its exact message. Here the success redirect
            // is empty.
            Assert.False(ExportPZ.PZSignDocExport("<a/>", "info", false, P12, "haslo", "", "http://blad", out string errorDesc, out _));
            Assert.Equal("Pusty adres przekierowania w przypadku sukcesu.", errorDesc);

            // Extra information 1025 characters long is rejected. Only the message prefix is
            // checked, so the limit quoted in the text is not pinned.
            Assert.False(ExportPZ.PZSignDocExport("<a/>", new string('x', 1025), false, P12, "haslo", "http://ok", "http://blad", out errorDesc, out _));
            Assert.StartsWith("Informacja dodatkowa nie może być dłuższa niż", errorDesc);

            // A certificate string that is not Base64 fails while the certificate is being read.
            Assert.False(ExportPZ.PZSignDocExport("<a/>", "info", false, "nie Base64", "haslo", "http://ok", "http://blad", out errorDesc, out _));
            Assert.StartsWith("Błąd odczytu certyfikatu", errorDesc);

            // Non-XML content ends in an HTTP 500 from the service, which the export reports with
            // the status code.
            Assert.False(ExportPZ.PZSignDocExport("tekst", "info", false, P12, "haslo", "http://ok", "http://blad", out errorDesc, out _));
            Assert.Equal("Wystąpił błąd komunikacji o kodzie HTTP: 500", errorDesc);

            // An unknown document path under the endpoint gives a not-found message that contains
            // the full URL.
            Assert.False(ExportPZ.PZGetSignedDoc("http://localhost:18801/podpis/999", false, P12, "haslo", out errorDesc, out _));
            Assert.Equal("Nie znaleziono dokumentu: http://localhost:18801/podpis/999", errorDesc);
        }
    }
}
