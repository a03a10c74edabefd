/*
 * Exercises the ExportZUS entry points against one generated PKCS#12 certificate: password
 * checking, reading identity data from the certificate subject, and signing XML given as a string,
 * as a file or as an XPath-selected node. Each signed result is checked with the
 * UniversalSignTests verifier. One test switches the shared Config singleton to the Java signer
 * and restores it afterwards. Utils.ParsePESEL is checked against fixed identifiers.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class ZUSTests
    {
        /// <summary>
        /// Built lazily so the key pair and base64 PKCS#12, protected with the password "zus", are
        /// created once and reused by every test in this class.
        /// </summary>
        private static readonly Lazy<string> P12 = new Lazy<string>(() => CertificateTests.P12(CertificateTests.TlsPair("SERIALNUMBER=PNOPL-44051401359,CN=Jan Maria Nowak,C=PL"), "zus"));

        /// <summary>
        /// Parses the signed XML with the shared loader and reports whether its signature checks
        /// out.
        /// </summary>
        private static bool Verifies(string xml)
        {
            return UniversalSignTests.Verifies(UniversalSignTests.Load(xml));
        }

        [Fact]
        public void ZUSCheckCertExport_ReturnsThumbprintAndDates_OrPasswordError()
        {
            Assert.True(ExportZUS.ZUSCheckCertExport(P12.Value, "zus", out string thumbprint, out string validFrom, out string validTo, out string errorDesc), errorDesc);
            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(P12.Value), "zus");
            Assert.Equal(certificate.Thumbprint.ToLower(), thumbprint);
            Assert.Equal(certificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"), validTo);

            // A wrong password must make the export return false with the fixed Polish error text,
            // not throw.
            Assert.False(ExportZUS.ZUSCheckCertExport(P12.Value, "zle", out thumbprint, out validFrom, out validTo, out errorDesc));
            Assert.Equal("Niepoprawne hasło lub plik certyfikatu.", errorDesc);
        }

        [Fact]
        public void ZUSGetUserDataExport_ReadsNameAndPESEL()
        {
            Assert.True(ExportZUS.ZUSGetUserDataExport(P12.Value, "zus", out _, out string serialNumberSubject, out string firstName, out string lastName,
                out string pesel, out string dateOfBirth, out char gender, out _, out _, out string errorDesc));
            Assert.Null(errorDesc);
            // The expected values show that the first subject name word becomes the first name and
            // the rest the last name, and that the PESEL is the serial number with its prefix
            // removed.
            Assert.Equal(("Jan", "Maria Nowak", "PNOPL-44051401359", "44051401359", "1944-05-14", 'M'), (firstName, lastName, serialNumberSubject, pesel, dateOfBirth, gender));
        }

        [Fact]
        public void ZUSSignDocExport_SignsInProcess_AndThroughJavaSigner()
        {
            Assert.True(ExportZUS.ZUSSignDocExport("<deklaracja xmlns=\"urn:zus\"><kwota>12</kwota></deklaracja>", P12.Value, "zus", true, false, out string errorDesc, out string xml), errorDesc);
            Assert.StartsWith("<?xml version=\"1.0\"", xml);
            Assert.True(Verifies(xml));

            // Config.Instance is process-wide, so the finally block resets the flag; otherwise
            // later tests would also sign through Java.
            Config.Instance.PodpisZUSPrzezJava = true;
            try
            {
                Assert.True(ExportZUS.ZUSSignDocExport("<inny><a>Łódź</a></inny>", P12.Value, "zus", true, false, out errorDesc, out xml), errorDesc);
                Assert.True(Verifies(xml));
                // Checks that non-ASCII text comes back unchanged from the Java signer.
                Assert.Contains("Łódź", xml);

                Assert.False(ExportZUS.ZUSSignDocExport("nie xml", P12.Value, "zus", true, false, out errorDesc, out xml));
                Assert.NotNull(errorDesc);
            }
            finally
            {
                Config.Instance.PodpisZUSPrzezJava = false;
            }
        }

        [Fact]
        public void ZUSSignXMLExport_WritesSignedNode()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<root><a>1</a><b><c>2</c></b></root>");

            Assert.True(ExportZUS.ZUSSignXMLExport(source, target, "/root/b", P12.Value, "zus", out string errorDesc), errorDesc);
            string xml = File.ReadAllText(target);
            Assert.Contains("<b><c>2</c>", xml);
            Assert.True(Verifies(xml));
        }

        [Fact]
        public void ZUSSignDocXPathExport_SignsSelectedNode()
        {
            Assert.True(ExportZUS.ZUSSignDocXPathExport("<r><a>1</a><b>2</b></r>", "/r/b", P12.Value, "zus", true, out string errorDesc, out string xml), errorDesc);
            // The Signature element is expected inside the selected node, directly after its text.
            Assert.Contains("<b>2<Signature", xml);
            Assert.True(Verifies(xml));
        }
    
        /// <summary>
        /// The second case shows the century coming from the month: month digits 27 give 2002-07,
        /// that is, month 07 in the 2000s. The first invalid case differs from a valid one only in
        /// its last digit, and the second is ten digits long, so both should give null.
        /// </summary>
        [Theory]
        [InlineData("44051401359", "1944-05-14", 'M')]
        [InlineData("02270803624", "2002-07-08", 'K')]
        [InlineData("85123100129", "1985-12-31", 'K')]
        [InlineData("44051401358", null, ' ')]
        [InlineData("4405140135", null, ' ')]
        public void ParsePESEL_ReadsCenturyFromMonth_AndRejectsBadChecksum(string pesel, string dateOfBirth, char gender)
        {
            var data = Utils.ParsePESEL(pesel);
            Assert.Equal(dateOfBirth, data?.DateOfBirth.ToString("yyyy-MM-dd"));
            Assert.Equal(gender, data?.Gender ?? ' ');
        }
    }
}
