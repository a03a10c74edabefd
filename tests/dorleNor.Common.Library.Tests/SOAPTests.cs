/*
 * Tests ExportSOAP signing and sending of a SOAP 1.2 envelope. Sign calls SignEnvelope with the
 * shared PKCS#12 bundle, Body-1 as the first referenced id, an optional second id and a timestamp
 * length in minutes. The first test inspects the Reference URIs of the produced signature and the
 * error paths. The second test starts a local SOAP listener, posts signed and altered envelopes to
 * it, and stops it in finally so the port is released even when an assertion fails.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class SOAPTests
    {
        /// <summary>
        /// The Body and the header To element each carry a wsu:Id, which the signature references
        /// as #Body-1 and #To-1. The s prefix is bound to the SOAP 1.2 namespace.
        /// </summary>
        private const string Envelope12 = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">"
            + "<s:Header><To wsu:Id=\"To-1\" xmlns=\"urn:a\">urn:usluga</To></s:Header><s:Body wsu:Id=\"Body-1\"><zapytanie xmlns=\"urn:test\">Ala ma kota</zapytanie></s:Body></s:Envelope>";

        /// <summary>
        /// Passing a null refId2 and 0 minutes drops the second reference and the timestamp, as the
        /// first test shows.
        /// </summary>
        private static string Sign(string envelope, string refId2, int timestampMinutes)
        {
            Assert.True(ExportSOAP.SignEnvelope(envelope, UniversalSignTests.P12.Value, "haslo", "Body-1", refId2, timestampMinutes, out string errorDesc, out string xml), errorDesc);
            return xml;
        }

        [Fact]
        public void SignEnvelope_ReferencesGivenIdsAndTimestamp_OrReportsPassword()
        {
            var document = new XmlDocument();
            document.LoadXml(Sign(Envelope12, "To-1", 5));
            // Collects the URI attribute of every ds:Reference in document order.
            var uris = document.GetElementsByTagName("Reference", "http://www.w3.org/2000/09/xmldsig#").Cast<XmlElement>().Select(x => x.GetAttribute("URI")).ToList();
            // The first two references follow the argument order: the body id, then refId2.
            Assert.Equal(new[] { "#Body-1", "#To-1" }, uris.Take(2));
            // The third reference points at the timestamp. Only the TS- prefix of its id is fixed,
            // so only the prefix is checked.
            Assert.StartsWith("#TS-", uris[2]);

            // Reuses the same XmlDocument. LoadXml replaces its previous content.
            document.LoadXml(Sign(Envelope12, null, 0));
            // With no second id and 0 minutes, the signature has a single reference and no
            // wsu:Timestamp element.
            Assert.Single(document.GetElementsByTagName("Reference", "http://www.w3.org/2000/09/xmldsig#"));
            Assert.Empty(document.GetElementsByTagName("Timestamp", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"));

            // A wrong password and an unreadable Base64 bundle both surface as certificate read
            // errors.
            Assert.False(ExportSOAP.SignEnvelope(Envelope12, UniversalSignTests.P12.Value, "zle", "Body-1", null, 5, out string errorDesc, out _));
            Assert.StartsWith("Błąd odczytu certyfikatu", errorDesc);

            Assert.False(ExportSOAP.SignEnvelope(Envelope12, "nie Base64", "haslo", "Body-1", null, 5, out errorDesc, out _));
            Assert.StartsWith("Błąd odczytu certyfikatu", errorDesc);
        }

        [Fact]
        public void SendEnvelope_DeliversSignedEnvelope_AndReturnsFaultForTampered()
        {
            // Start returns the listener, which must be stopped in finally.
            var listener = SoapEndpoint.Program.Start("http://localhost:18089/soap/");
            try
            {
                string signed = Sign(Envelope12, "To-1", 5);
                // Sends the signed envelope with the urn:test/zapytaj action. The answer echoes
                // the body element's name and its text.
                Assert.True(ExportSOAP.SendEnvelope(signed, "urn:test/zapytaj", "", "", "http://localhost:18089/soap/", 10000, 3072, false, false, out string errorDesc, out string answer), errorDesc);
                Assert.Contains("<Operacja>zapytanie</Operacja><Tresc>Ala ma kota</Tresc>", answer);

                // Changing the body text after signing makes the server reject the WS-Security
                // signature. The export returns false with the HTTP 500 message and still fills
                // answer with the fault text.
                Assert.False(ExportSOAP.SendEnvelope(signed.Replace("Ala ma kota", "Ala ma psa"), "urn:test/zapytaj", "", "", "http://localhost:18089/soap/", 10000, 3072, false, false, out errorDesc, out answer));
                Assert.Equal("Wystąpił błąd komunikacji o kodzie HTTP: 500", errorDesc);
                Assert.Contains("Podpis WS-Security nie jest poprawny.", answer);

                // A timeout of 0 is refused with the export's own parameter message.
                Assert.False(ExportSOAP.SendEnvelope(signed, "urn:test/zapytaj", "", "", "http://localhost:18089/soap/", 0, 3072, false, false, out errorDesc, out answer));
                Assert.Equal("Przekazano nieprawidłową wartość parametru timeout.", errorDesc);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
