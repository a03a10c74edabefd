/*
 * Tests ExportSmartCard, ExportEDowod and Logger against SoftHSM2 tokens stored in a tokens folder
 * next to the test assembly. UseToken chooses the token set by pointing SOFTHSM2_CONF at that
 * set's configuration, so each test calls it before exporting. The certificate-check test serves a
 * CRL from a local HttpListener and swaps its bytes mid-test. ECDSA verification is also run in
 * newly created AppDomains, passing data through SetData and GetData.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using Xunit;
using static dorleNor.Common.Library.Tests.UniversalSignTests;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// Signing through PKCS#11 with the SoftHSM2 tokens that tests/make-tokens creates (PIN 1234).
    /// </summary>
    public class TokenTests
    {
        /// <summary>
        /// Path of the PKCS#11 library passed to every ExportEDowod call.
        /// </summary>
        private const string Module = "/usr/lib/softhsm/libsofthsm2.so";

        /// <summary>
        /// Each token set used below (smartcard, uniewazniona, dwa, edowod, brak) is addressed by
        /// name under this folder, and the CA files sit under ca.
        /// </summary>
        private static readonly string tokens = Path.Combine(Path.GetDirectoryName(typeof(TokenTests).Assembly.Location), "tokens");

        private static void UseToken(string name)
        {
            // The variable is process-wide and stays set after the test, so each test sets its own
            // token before use.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(tokens, name, "softhsm2.conf"));
        }

        [Fact]
        public void SmartCardlSignDocExport_SignsVerifiably_AndVerificationExportChecksIt()
        {
            UseToken("smartcard");
            // Signs with PIN 1234. The result must pass both the framework check and the export's
            // own verification below.
            Assert.True(ExportSmartCard.SmartCardlSignDocExport("<wniosek><kwota>10</kwota></wniosek>", "1234", true, false, false, out string errorDesc, out string xml), errorDesc);
            Assert.True(UniversalSignTests.Verifies(Load(xml)));

            Assert.True(ExportSmartCard.SmartCardlSignVerificationExport(xml, false, false, out errorDesc), errorDesc);
            // Changing the amount after signing must make the export's check fail with its fixed
            // message.
            Assert.False(ExportSmartCard.SmartCardlSignVerificationExport(xml.Replace("<kwota>10", "<kwota>99"), false, false, out errorDesc));
            Assert.Equal("Podpis jest nieprawidłowy.", errorDesc);
        }

        [Fact]
        public void SmartCardSignXMLExport_AndSignDocXPathExport_SignSelectedNode()
        {
            UseToken("smartcard");
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<r><a>1</a><b>2</b></r>");
            Assert.True(ExportSmartCard.SmartCardSignXMLExport(source, target, "/r/b", "1234", true, false, out string errorDesc), errorDesc);
            // Parses from the first "<b" so that only the signed element and what follows it are
            // loaded.
            Assert.Equal("b", Load(File.ReadAllText(target).Substring(File.ReadAllText(target).IndexOf("<b"))).DocumentElement.Name);

            Assert.True(ExportSmartCard.SmartCardSignDocXPathExport("<r><a>1</a><b>2</b></r>", "/r/a", "1234", true, false, out errorDesc, out string xml), errorDesc);
            var document = Load(xml);
            Assert.Equal("a", document.DocumentElement.Name);
            Assert.True(UniversalSignTests.Verifies(document));
        }

        /// <summary>
        /// Minimal IConfig that turns logging on and sends it to a chosen file.
        /// </summary>
        private class LogConfig : IConfig
        {
            public bool LogEnable => true;

            public string LogPath { get; set; }
        }

        [Fact]
        public void Logger_WritesAPinSoThatItsPlainHashIsNotInTheLog()
        {
            string log = Path.GetTempFileName();
            // Logger has a non-public instance constructor, so it is created through reflection
            // with the config as its only argument.
            var logger = (Logger)Activator.CreateInstance(typeof(Logger), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new LogConfig { LogPath = log } }, null);
            logger.WriteInParamAsSHA256("pin", "1234");
            logger.WriteInParamAsSHA256("pin", "1234");
            string[] lines = File.ReadAllLines(log);
            // Logging the same PIN twice must give identical lines, so the written value is
            // deterministic.
            Assert.Equal(lines[0], lines[1]);
            // The logged value must differ from the plain SHA-256 of the PIN that
            // Utils.ComputeSHA256 produces.
            Assert.DoesNotContain(Utils.ComputeSHA256(System.Text.Encoding.UTF8.GetBytes("1234")), lines[0]);
        }

        [Fact]
        public void SmartCard_WrongPinOrMissingToken_AreReported()
        {
            UseToken("smartcard");
            // A wrong PIN is reported as a signature computation error with the PIN message.
            Assert.False(ExportSmartCard.SmartCardlSignDocExport("<a/>", "9999", true, false, false, out string errorDesc, out _));
            Assert.Equal("Wystąpił błąd podczas wyliczania podpisu. Nieprawidłowy kod PIN.", errorDesc);

            // Switching to the brak set makes the export fail with the no-driver or no-device
            // message.
            UseToken("brak");
            Assert.False(ExportSmartCard.SmartCardlSignDocExport("<a/>", "1234", true, false, false, out errorDesc, out _));
            Assert.Equal("Brak odpowiedniego sterownika obsługi lub niepodłączone urządzenie do podpisu kwalifikowanego.", errorDesc);
        }

        [Fact]
        public void SmartCard_CertificateCheck_RejectsRevokedOnCrl_AndSignsWithGoodOne()
        {
            // Base64 of the CA certificate's DER bytes, in the form the settings file expects.
            string ca = Convert.ToBase64String(new X509Certificate2(Path.Combine(tokens, "ca", "ca.pem")).RawData);
            // Writes settings.xml into the helper's configuration folder, listing this CA under
            // LocalStore/CACertificate for the certificate check.
            File.WriteAllText(Path.Combine(SmartCardXadesHelper.ConfigFilePath, "settings.xml"),
                $"<Settings><LocalStore><CACertificate><X509Certificate>{ca}</X509Certificate></CACertificate></LocalStore></Settings>");
            // The thread lambda captures crl, so reassigning it later changes what the next
            // request receives.
            byte[] crl = File.ReadAllBytes(Path.Combine(tokens, "ca", "ca.crl"));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:18870/");
            listener.Start();
            // A background thread answers every request with the current CRL bytes until the
            // listener stops. GetContext throws once Stop is called, and swallowing that lets the
            // loop see IsListening false and end.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        context.Response.OutputStream.Write(crl, 0, crl.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            try
            {
                UseToken("smartcard");
                // The fourth argument set to true turns on the certificate check. The good token's
                // certificate passes it.
                Assert.True(ExportSmartCard.SmartCardlSignDocExport("<a>1</a>", "1234", true, true, false, out string errorDesc, out _), errorDesc);

                // A token whose certificate appears on the CA's list is refused. The message ends
                // with a trailing space.
                UseToken("uniewazniona");
                Assert.False(ExportSmartCard.SmartCardlSignDocExport("<a>1</a>", "1234", true, true, false, out errorDesc, out _));
                Assert.Equal("Brak certyfikatów kwalifikowanych. Certyfikat został unieważniony. ", errorDesc);

                // A list that the CA did not sign does not count, whatever it lists.
                crl = File.ReadAllBytes(Path.Combine(tokens, "ca", "obca.crl"));
                Assert.False(ExportSmartCard.SmartCardlSignDocExport("<a>1</a>", "1234", true, true, false, out errorDesc, out _));
                Assert.Contains("Nieprawidłowy podpis listy CRL", errorDesc);
                // Restores the CA-signed list so later calls see it again.
                crl = File.ReadAllBytes(Path.Combine(tokens, "ca", "ca.crl"));

                // A token holding two certificates. With or without the check, the signature must
                // embed cert04.der, so the same certificate is chosen either way.
                UseToken("dwa");
                foreach (bool onlyQualified in new[] { true, false })
                {
                    Assert.True(ExportSmartCard.SmartCardlSignDocExport("<a>1</a>", "1234", true, onlyQualified, false, out errorDesc, out string xml), errorDesc);
                    Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(tokens, "dwa", "cert04.der"))), xml);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SmartCardlSignVerificationExport_VerifiesECDsaSignature_InFreshAppDomain()
        {
            UseToken("edowod");
            // Signs with the EC key through ExportEDowod, then verifies in separate domains below.
            Assert.True(ExportEDowod.EDowodSignDocExport("<wniosek><kwota>10</kwota></wniosek>", true, false, Module, "1234", null, out string errorDesc, out string xml), errorDesc);
            // Pairs each document with its expected result: the original is valid and the altered
            // copy is not.
            foreach (var (document, valid) in new[] { (xml, true), (xml.Replace("<kwota>10", "<kwota>99"), false) })
            {
                // A new domain built from the current setup information. DoCallBack runs a static
                // method with no arguments, so the input and output travel through domain data
                // slots.
                var domain = AppDomain.CreateDomain("weryfikacja", null, AppDomain.CurrentDomain.SetupInformation);
                domain.SetData("xml", document);
                domain.DoCallBack(VerifyInCurrentDomain);
                Assert.Equal(valid, (bool)domain.GetData("wynik"));
                // Unloading after each check means the next document is verified in another new
                // domain.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the new domain: it reads the xml slot and stores the export's result under
        /// wynik.
        /// </summary>
        private static void VerifyInCurrentDomain()
        {
            var domain = AppDomain.CurrentDomain;
            domain.SetData("wynik", ExportSmartCard.SmartCardlSignVerificationExport((string)domain.GetData("xml"), false, false, out _));
        }

        [Fact]
        public void EDowodSignDocExport_SignsWithECKey_VerifiedByOwnCheck()
        {
            UseToken("edowod");
            Assert.True(ExportEDowod.EDowodSignDocExport("<wniosek><kwota>10</kwota></wniosek>", true, false, Module, "1234", null, out string errorDesc, out string xml), errorDesc);
            // The signature must name the ECDSA with SHA-256 algorithm, showing the EC key was
            // used.
            Assert.Contains("ecdsa-sha256", xml);
            Assert.True(ExportSmartCard.SmartCardlSignVerificationExport(xml, false, false, out errorDesc), errorDesc);
            Assert.False(ExportSmartCard.SmartCardlSignVerificationExport(xml.Replace("<kwota>10", "<kwota>99"), false, false, out errorDesc));

            // A wrong PIN gives the same message as the smart-card path.
            Assert.False(ExportEDowod.EDowodSignDocExport("<a/>", true, false, Module, "0000", null, out errorDesc, out _));
            Assert.Equal("Wystąpił błąd podczas wyliczania podpisu. Nieprawidłowy kod PIN.", errorDesc);
        }

        [Fact]
        public void EDowodSignXMLExport_AndSignDocXPathExport_SignSelectedNode()
        {
            UseToken("edowod");
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<r><a>1</a><b>2</b></r>");
            // The file written by the eDowód export must pass the smart-card verification export.
            Assert.True(ExportEDowod.EDowodSignXMLExport(source, target, "/r/b", Module, "1234", null, out string errorDesc), errorDesc);
            Assert.True(ExportSmartCard.SmartCardlSignVerificationExport(File.ReadAllText(target), false, false, out errorDesc), errorDesc);

            Assert.True(ExportEDowod.EDowodSignDocXPathExport("<r><a>1</a><b>2</b></r>", "/r/a", true, Module, "1234", null, out errorDesc, out string xml), errorDesc);
            // Loads from the first "<a" so that only the selected element is parsed.
            Assert.Equal("a", Load(xml.Substring(xml.IndexOf("<a"))).DocumentElement.Name);
        }

        [Fact]
        public void EDowodGetUserDataExport_ReturnsHolderFromToken()
        {
            UseToken("edowod");
            // Reads the holder's data from the token, passing a statement text along with the
            // module, PIN and a null argument.
            Assert.True(ExportEDowod.EDowodGetUserDataExport("Oświadczam, że dane są prawdziwe.", false, Module, "1234", null,
                out string serialNumber, out string firstName, out string lastName, out string pesel, out string dateOfBirth, out char gender, out string errorDesc), errorDesc);
            Assert.Equal(("PNOPL-02270803624", "Anna", "Nowak", "02270803624", "2002-07-08", 'K'), (serialNumber, firstName, lastName, pesel, dateOfBirth, gender));
        }
    }
}
