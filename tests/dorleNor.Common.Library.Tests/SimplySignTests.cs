/*
 * Tests each ExportSimplySign operation in two forms, one taking client id, user and password and
 * one taking an API token. The service is a Java program started from the repository as a child
 * process. The lazy Pem value starts it once, waits for its first output line, points
 * Config.Instance.AdresSimplySign at it and fetches the card's only certificate as PEM. Every test
 * reads Pem.Value or calls ApiToken first, which forces that start. Signed XML is checked with
 * UniversalSignTests.Verifies and Load, and signed PDFs with the KIRTests helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static dorleNor.Common.Library.Tests.UniversalSignTests;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// Runs the SimplySign exports against the cloud signature stand-in (stubs/simplysign), pointed at by the AdresSimplySign setting.
    /// </summary>
    public class SimplySignTests
    {
        /// <summary>
        /// The same card number and PIN go on the service's command line, so signing with them
        /// succeeds and any other PIN is refused.
        /// </summary>
        private const string Card = "KARTA-7", Pin = "123456";

        /// <summary>
        /// The factory runs once. Its result is both the gate that starts the service and the
        /// certificate expected in later assertions.
        /// </summary>
        private static readonly Lazy<string> Pem = new Lazy<string>(() =>
        {
            // Climbs five directory levels from the test assembly's folder to reach simplysign.jar
            // in the repository.
            string jar = Path.Combine(Path.GetDirectoryName(typeof(SimplySignTests).Assembly.Location), "..", "..", "..", "..", "..", "stubs", "simplysign", "simplysign.jar");
            // Passes the same port, credentials, card and PIN that the tests use. Output is
            // redirected so it can be read below.
            var service = Process.Start(new ProcessStartInfo("java", $"-jar {jar} 18901 klient-1 jan haslo {Card} {Pin}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Kills the process when the test AppDomain unloads, so it does not outlive the run.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => service.Kill();
            // Reading one line blocks until the process prints something, so the requests that
            // follow are made only after that.
            service.StandardOutput.ReadLine();
            Config.Instance.AdresSimplySign = "http://localhost:18901";
            Assert.True(ExportSimplySign.SimplySignGetCertsExport(false, "klient-1", "jan", "haslo", true, out string errorDesc, out string result), errorDesc);
            // Single() fails the set-up unless exactly one certificate is listed.
            return (string)JArray.Parse(result).Single()["PEM"];
        });

        /// <summary>
        /// Touching Pem first makes sure the service is running. Each call then fetches a fresh
        /// token, whose lifetime must be 3600.
        /// </summary>
        private static string ApiToken()
        {
            Assert.NotNull(Pem.Value);
            Assert.True(ExportSimplySign.SimplySignGetApiTokenExport(false, "klient-1", "jan", "haslo", out string errorDesc, out string apiToken, out int expiresIn), errorDesc);
            Assert.Equal(3600, expiresIn);
            return apiToken;
        }

        [Fact]
        public void SimplySignGetApiTokenExport_GivesToken_OrRefusesWrongPassword()
        {
            Assert.NotEmpty(ApiToken());
            // A wrong password returns false with a fixed message and leaves the token null.
            Assert.False(ExportSimplySign.SimplySignGetApiTokenExport(false, "klient-1", "jan", "zle", out string errorDesc, out string apiToken, out _));
            Assert.Equal("Wystąpił błąd: nieprawidłowy token.", errorDesc);
            Assert.Null(apiToken);
        }

        [Fact]
        public void SimplySignGetCertsExport_ListsCardCertificate_ForCredentialsAndApiToken()
        {
            // The token form must list the same card and the same PEM that the credentials form
            // returned during set-up.
            Assert.True(ExportSimplySign.SimplySignGetCertsApiTokenExport(false, ApiToken(), true, out string errorDesc, out string result), errorDesc);
            var certificate = JArray.Parse(result).Single();
            Assert.Equal(Card, (string)certificate["CardNo"]);
            Assert.Equal(Pem.Value, (string)certificate["PEM"]);

            // An empty token is refused with its own message.
            Assert.False(ExportSimplySign.SimplySignGetCertsApiTokenExport(false, "", true, out errorDesc, out _));
            Assert.Equal("Brak API Token.", errorDesc);
        }

        /// <summary>
        /// Covers a plain document and a namespaced one containing Polish diacritics.
        /// </summary>
        [Theory]
        [InlineData("<wniosek><kwota>10</kwota></wniosek>")]
        [InlineData("<faktura xmlns=\"urn:f\"><nr>FV/1</nr><opis>Zażółć</opis></faktura>")]
        public void SimplySignSignDocExport_SignsVerifiably_ForCredentialsAndApiToken(string document)
        {
            Assert.True(ExportSimplySign.SimplySignSignDocExport(document, false, "klient-1", "jan", "haslo", Pem.Value, null, Card, Pin, true, false, out string errorDesc, out string xml), errorDesc);
            Assert.True(Verifies(Load(xml)));
            // With the final flag set, the output is only the ds:Signature element, as the
            // StartsWith check requires.
            Assert.True(ExportSimplySign.SimplySignSignDocApiTokenExport(document, false, ApiToken(), Pem.Value, null, Card, Pin, true, true, out errorDesc, out xml), errorDesc);
            Assert.StartsWith("<ds:Signature", xml);

            // Same call as above with a PIN the service does not know.
            Assert.False(ExportSimplySign.SimplySignSignDocExport(document, false, "klient-1", "jan", "haslo", Pem.Value, null, Card, "654321", true, false, out errorDesc, out _));
            Assert.Equal("Nieprawidłowy PIN.", errorDesc);
        }

        [Fact]
        public void SimplySignSignXMLExport_WritesSignedNode_ForCredentialsAndApiToken()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<r><a>1</a><b>2</b></r>");
            // The file form writes the signed /r/b node to target, so its root is b.
            Assert.True(ExportSimplySign.SimplySignSignXMLExport(source, target, "/r/b", false, "klient-1", "jan", "haslo", Pem.Value, null, Card, Pin, out string errorDesc), errorDesc);
            Assert.Equal("b", Load(File.ReadAllText(target)).DocumentElement.Name);
            // The token form overwrites target with a signed /r/a and must still verify.
            Assert.True(ExportSimplySign.SimplySignSignXMLApiTokenExport(source, target, "/r/a", false, ApiToken(), Pem.Value, null, Card, Pin, out errorDesc), errorDesc);
            Assert.True(Verifies(Load(File.ReadAllText(target))));
        }

        [Fact]
        public void SimplySignSignXPathExport_SignsSelectedNode_ForCredentialsAndApiToken()
        {
            // The string forms return only the node chosen by XPath: a here and b in the token
            // call.
            Assert.True(ExportSimplySign.SimplySignSignXPathExport("<r><a>1</a><b>2</b></r>", "/r/a", false, "klient-1", "jan", "haslo", Pem.Value, null, Card, Pin, true, out string errorDesc, out string xml), errorDesc);
            Assert.Equal("a", Load(xml).DocumentElement.Name);
            Assert.True(ExportSimplySign.SimplySignSignXPathApiTokenExport("<r><a>1</a><b>2</b></r>", "/r/b", false, ApiToken(), Pem.Value, null, Card, Pin, true, out errorDesc, out xml), errorDesc);
            Assert.Equal("b", Load(xml).DocumentElement.Name);
        }

        [Fact]
        public void SimplySignGetUserDataSignedDocExport_ReadsSignerFromCertificate_ForCredentialsAndApiToken()
        {
            // Signs the given text and reads the signer's data from the certificate. The serial
            // number of the subject carries a PESEL: prefix before the number returned in pesel.
            Assert.True(ExportSimplySign.SimplySignGetUserDataSignedDocExport("<o>Oświadczam</o>", false, "klient-1", "jan", "haslo", Pem.Value, null, Card, Pin, true,
                out _, out string serialNumberSubject, out string firstName, out string lastName, out string pesel, out string dateOfBirth, out char gender, out _, out _, out string errorDesc), errorDesc);
            Assert.Equal(("PESEL:44051401359", "Jan", "Kowalski", "44051401359", "1944-05-14", 'M'), (serialNumberSubject, firstName, lastName, pesel, dateOfBirth, gender));
            // The token form is checked only on the last name.
            Assert.True(ExportSimplySign.SimplySignGetUserDataSignedDocApiTokenExport("<o>Oświadczam</o>", false, ApiToken(), Pem.Value, null, Card, Pin, true,
                out _, out _, out _, out lastName, out _, out _, out _, out _, out _, out errorDesc), errorDesc);
            Assert.Equal("Kowalski", lastName);
        }

        [Fact]
        public void SimplySignGetUserDataExport_ReadsPersonFromPem()
        {
            // Reads person data directly from the PEM, without signing. The serial number and
            // validity start are checked only as non-empty.
            Assert.True(ExportSimplySign.SimplySignGetUserDataExport(Pem.Value, out string serialNumber, out _, out string firstName, out string lastName, out string pesel, out _, out char gender, out string validFrom, out _, out string errorDesc), errorDesc);
            Assert.Equal(("Jan", "Kowalski", "44051401359", 'M'), (firstName, lastName, pesel, gender));
            Assert.NotEmpty(serialNumber);
            Assert.NotEmpty(validFrom);
        }

        [Fact]
        public void SimplySignVerifyExport_AcceptsSignedAndRejectsTampered()
        {
            // With both trailing flags false, the full signed document comes back, which the
            // export's own check then verifies.
            Assert.True(ExportSimplySign.SimplySignSignDocExport("<a>oryginał</a>", false, "klient-1", "jan", "haslo", Pem.Value, null, Card, Pin, false, false, out string errorDesc, out string xml), errorDesc);
            Assert.True(ExportSimplySign.SimplySignVerifyExport(xml, out errorDesc), errorDesc);
            Assert.False(ExportSimplySign.SimplySignVerifyExport(xml.Replace("oryginał", "zmiana"), out errorDesc));
        }

        [Theory]
        [InlineData("Umowa 1")]
        [InlineData("Faktura 2")]
        public void SimplySignSignPDFExport_AddsPAdESSignature_ForCredentialsAndApiToken(string text)
        {
            // KIRTests.Pdf builds a PDF containing the given text. Its length is passed
            // separately.
            byte[] pdf = KIRTests.Pdf(text);
            Assert.True(ExportSimplySign.SimplySignSignPDFExport(pdf, pdf.Length, false, "klient-1", "jan", "haslo", Pem.Value, Card, Pin, out string errorDesc, out byte[] signed, out int size), errorDesc);
            // The size output must equal the length of the returned array.
            Assert.Equal(signed.Length, size);
            Assert.True(KIRTests.VerifiesPAdES(signed));
            Assert.True(ExportSimplySign.SimplySignSignPDFApiTokenExport(pdf, pdf.Length, false, ApiToken(), Pem.Value, Card, Pin, out errorDesc, out signed, out _), errorDesc);
            Assert.True(KIRTests.VerifiesPAdES(signed));

            // An unknown token reaches the server, and the export's message ends with the
            // Unauthorized status.
            Assert.False(ExportSimplySign.SimplySignSignPDFApiTokenExport(pdf, pdf.Length, false, "zly", Pem.Value, Card, Pin, out errorDesc, out _, out _));
            Assert.EndsWith("serwer zwrócił kod HTTP Unauthorized (Unauthorized).", errorDesc);
        }
    }
}
