/*
 * Drives ExportKIR's signing, verification and card-reading exports with Config.Instance.PodpisKIR
 * switched on and the test card's PIN. Each result is checked by parsing the returned XML or PDF
 * and verifying its signature. xUnit builds a new instance for every test and disposes it
 * afterwards, so the constructor sets the shared flag before each test and Dispose clears it
 * after. SignedDocument unwraps the signed document a TaskList result carries, Pdf builds a
 * minimal input file, and VerifiesPAdES checks the CMS signature in a signed PDF.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Org.BouncyCastle.Cms;
using Xunit;
using static dorleNor.Common.Library.Tests.UniversalSignTests;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// ExportKIR in Java mode (PodpisKIR) through the kir.common.dorlenor.jar stand-in and the test card
    /// (PIN 1234) that stubs/kir/build puts beside the library.
    /// </summary>
    public class KIRTests : IDisposable
    {
        private const string Pin = "1234";

        public KIRTests()
        {
            Config.Instance.PodpisKIR = true;
        }

        public void Dispose()
        {
            Config.Instance.PodpisKIR = false;
        }

        /// <summary>
        /// UTF-8 bytes as Base64, the form the DataToSign elements of task lists carry.
        /// </summary>
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>The signed document that a returned TaskList holds in its SignatureToCreate.</summary>
        private static XmlDocument SignedDocument(string taskList)
        {
            var document = Load(taskList);
            Assert.Equal("TaskList", document.DocumentElement.LocalName);
            // SignatureToCreate is found by local name, whatever its namespace; its text is Base64
            // of the UTF-8 signed document, which is parsed again with Load.
            return Load(Encoding.UTF8.GetString(Convert.FromBase64String(document.SelectSingleNode("//*[local-name()='SignatureToCreate']").InnerText.Trim())));
        }

        [Fact]
        public void SignDocExport_SignsVerifiably_OrReturnsOnlyTheSignature()
        {
            Assert.True(ExportKIR.SignDocExport("<wniosek><kwota>10</kwota></wniosek>", true, true, false, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            var document = Load(xml);
            Assert.True(UniversalSignTests.Verifies(document));
            // Changing the amount from 10 to 99 after signing must break verification, which shows
            // that the signature covers the content.
            document.GetElementsByTagName("kwota")[0].InnerText = "99";
            Assert.False(UniversalSignTests.Verifies(document));

            Assert.True(ExportKIR.SignDocExport("<a>tekst</a>", false, false, true, false, false, Pin, out errorDesc, out xml), errorDesc);
            // With this flag combination only a Signature element comes back, not the signed
            // document.
            Assert.Equal("Signature", Load(xml).DocumentElement.LocalName);
        }

        [Fact]
        public void SignDocXPathExport_SignsSelectedNode_OrRejectsBadXPath()
        {
            Assert.True(ExportKIR.SignDocXPathExport("<r><a>1</a><b>2</b></r>", "/r/b", false, true, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            var document = Load(xml);
            // Only the node selected by /r/b is returned and signed, so it becomes the root of the
            // result.
            Assert.Equal("b", document.DocumentElement.Name);
            Assert.True(UniversalSignTests.Verifies(document));

            // /r/[ is not a valid XPath and gets a fixed message; unclosed XML in the next call
            // gets a message containing the exception type name instead.
            Assert.False(ExportKIR.SignDocXPathExport("<r/>", "/r/[", false, true, false, false, Pin, out errorDesc, out _));
            Assert.Equal("Niepoprawny XPath.", errorDesc);

            Assert.False(ExportKIR.SignDocXPathExport("<r><a>1</a>", "/r/a", false, true, false, false, Pin, out errorDesc, out _));
            Assert.Contains("XmlException", errorDesc);
        }

        [Fact]
        public void MakeTaskListExport_SignsTheDataOfTheSigningTask()
        {
            // One XAdES-BES task with embedded data; the document to sign travels Base64-encoded,
            // and SignedDocument recovers it, signed, from the TaskList result.
            string makeTaskList = "<MakeTaskList><MakeSigningTask><MakeSigningTaskProperties><SignatureFormat>XAdES-BES</SignatureFormat>" +
                "<DataEmbedding>true</DataEmbedding></MakeSigningTaskProperties><DataToSign><Base64Binary>" + Base64("<deklaracja><kwota>120</kwota></deklaracja>") +
                "</Base64Binary></DataToSign></MakeSigningTask></MakeTaskList>";
            Assert.True(ExportKIR.MakeTaskListExport(makeTaskList, true, true, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            var document = SignedDocument(xml);
            Assert.Equal("deklaracja", document.DocumentElement.Name);
            Assert.True(UniversalSignTests.Verifies(document));
        }

        [Fact]
        public void TaskListExport_SignsTheItem_AndReportsTheSignersError()
        {
            string taskList = "<TaskList><SigningTask Format=\"EPO-XAdES-BES\" DataEmbedding=\"true\"><SigningTaskItem Id=\"ID-1\"><DataToSign><Base64Binary>" +
                Base64("<zeznanie rok=\"2026\"/>") + "</Base64Binary></DataToSign><SignatureToCreate><Base64Binary/></SignatureToCreate></SigningTaskItem></SigningTask></TaskList>";
            Assert.True(ExportKIR.TaskListExport(taskList, false, true, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            Assert.True(UniversalSignTests.Verifies(SignedDocument(xml)));

            // A document whose root is not TaskList is refused with a message saying so.
            Assert.False(ExportKIR.TaskListExport("<MakeTaskList/>", false, true, false, false, Pin, out errorDesc, out xml));
            Assert.Equal("Dokument nie jest listą zadań (TaskList).", errorDesc);
        }

        [Fact]
        public void GetUserDataExport_ReturnsTheCardCertificatesFields()
        {
            Assert.True(ExportKIR.GetUserDataExport("Oświadczam, że dane są prawdziwe.", true, true, false, false, Pin, out string serialNumber, out string firstName,
                out string lastName, out string pesel, out string dateOfBirth, out char gender, out string errorDesc), errorDesc);
            // The expected values are those in the test card's certificate: the serial number is
            // PNOPL- followed by the pesel value, and gender comes back as a single char.
            Assert.Equal(("PNOPL-79031505671", "Piotr", "Zieliński", "79031505671", "1979-03-15", 'M'), (serialNumber, firstName, lastName, pesel, dateOfBirth, gender));
        }

        [Fact]
        public void VerifyExport_AcceptsSignedDocument_AndRejectsTamperedOne()
        {
            Assert.True(ExportKIR.SignDocExport("<wniosek><kwota>10</kwota></wniosek>", false, false, false, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            // A document signed with every option off must verify; replacing the amount text in
            // the serialized XML must make VerifyExport return false with its fixed message.
            Assert.True(ExportKIR.VerifyExport(xml, false, true, out errorDesc), errorDesc);
            Assert.False(ExportKIR.VerifyExport(xml.Replace("<kwota>10", "<kwota>99"), false, true, out errorDesc));
            Assert.Equal("Podpis jest niepoprawny.", errorDesc);
        }

        [Fact]
        public void eDeklaracjeExport_SignsTheDeclaration()
        {
            // With the third flag set, the signed declaration comes back directly. With it cleared
            // (next call), it comes wrapped in a TaskList that SignedDocument must unwrap.
            Assert.True(ExportKIR.eDeklaracjeExport("<Deklaracja><Podatek>15</Podatek></Deklaracja>", true, true, true, false, false, Pin, out string errorDesc, out string xml), errorDesc);
            var document = Load(xml);
            Assert.Equal("Deklaracja", document.DocumentElement.Name);
            Assert.True(UniversalSignTests.Verifies(document));

            Assert.True(ExportKIR.eDeklaracjeExport("<Deklaracja><Podatek>15</Podatek></Deklaracja>", true, true, false, false, false, Pin, out errorDesc, out xml), errorDesc);
            Assert.Equal("Deklaracja", SignedDocument(xml).DocumentElement.Name);
        }

        [Fact]
        public void SignPDFExport_AddsAPAdESSignatureThatVerifies_OrRejectsAMissingFile()
        {
            // The target name holds a space and a GUID, so a path with a space is exercised and
            // outputs of separate runs do not collide.
            string source = Path.GetTempFileName(), target = Path.Combine(Path.GetTempPath(), "podpisany " + Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(source, Pdf("Umowa 1"));
            Assert.True(ExportKIR.SignPDFExport(source, target, true, false, false, Pin, out string errorDesc), errorDesc);
            Assert.True(VerifiesPAdES(File.ReadAllBytes(target)));

            // A source path that does not exist gets a fixed message; SignXMLExport below does the
            // same for XML files.
            Assert.False(ExportKIR.SignPDFExport(source + ".brak", target, true, false, false, Pin, out errorDesc));
            Assert.Equal("Nieprawidłowa ścieżka do pliku PDF do podpisu.", errorDesc);
        }

        [Fact]
        public void SignXMLExport_WritesTheSignedNode_OrRejectsAMissingFile()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "<r><a>1</a><b>2</b></r>");
            Assert.True(ExportKIR.SignXMLExport(source, target, "/r/a", true, false, false, Pin, out string errorDesc), errorDesc);
            var document = Load(File.ReadAllText(target));
            Assert.Equal("a", document.DocumentElement.Name);
            Assert.True(UniversalSignTests.Verifies(document));

            Assert.False(ExportKIR.SignXMLExport(source + ".brak", target, "/r/a", true, false, false, Pin, out errorDesc));
            Assert.Equal("Nieprawidłowa ścieżka do pliku XML do podpisu.", errorDesc);
        }

        [Fact]
        public void KIR_WrongPinOrMissingCard_AreReported()
        {
            Assert.False(ExportKIR.SignDocExport("<a/>", false, true, false, false, false, "9999", out string errorDesc, out _));
            // The message must match exactly, trailing space included.
            Assert.Equal("Niepoprawny kod PIN. ", errorDesc);

            // The card is karta.p12 beside the test assembly. Moving it away makes the export
            // report a missing card, and finally moves it back so later tests still find it.
            string card = Path.Combine(Path.GetDirectoryName(typeof(KIRTests).Assembly.Location), "kir.common.dorlenor_lib", "karta.p12");
            File.Move(card, card + ".wyjeta");
            try
            {
                Assert.False(ExportKIR.SignDocExport("<a/>", false, true, false, false, false, Pin, out errorDesc, out _));
                Assert.Equal("Nie znaleziono karty. (kod błędu: 2017). Sprawdź, czy czytnik jest podpięty do komputera oraz czy karta z podpisem jest włożona do czytnika.", errorDesc);
            }
            finally
            {
                File.Move(card + ".wyjeta", card);
            }
        }

        /// <summary>
        /// Whether the CMS signature in the PDF's /Contents verifies over its /ByteRange.
        /// </summary>
        internal static bool VerifiesPAdES(byte[] pdf)
        {
            // ISO-8859-1 maps each byte to one char, so string offsets equal byte offsets in the
            // file.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            // Takes the four numbers of the first /ByteRange; Skip(1) drops the whole-match group,
            // so [0 840 19042 1200] gives 0, 840, 19042 and 1200.
            int[] range = Regex.Match(text, @"/ByteRange \[(\d+) (\d+) (\d+) (\d+)\]").Groups.Cast<Group>().Skip(1).Select(g => int.Parse(g.Value)).ToArray();
            // The signed bytes are the two ranges joined: for that example, the first 840 bytes
            // and then 1200 bytes from offset 19042.
            byte[] signedContent = pdf.Skip(range[0]).Take(range[1]).Concat(pdf.Skip(range[2]).Take(range[3])).ToArray();
            // The gap between the ranges holds the signature as hex inside angle brackets, so one
            // character is skipped at each end: 19042 - 840 - 2 = 18200 hex digits starting at
            // 841.
            string contents = text.Substring(range[1] + 1, range[2] - range[1] - 2);
            // Each pair of hex digits becomes one byte, 9100 bytes for the example.
            byte[] padded = Enumerable.Range(0, contents.Length / 2).Select(i => Convert.ToByte(contents.Substring(i * 2, 2), 16)).ToArray();
            // Reading one ASN.1 object and re-encoding it keeps only the CMS structure and leaves
            // out any bytes after it; the signed bytes are supplied as detached content.
            var cms = new CmsSignedData(new CmsProcessableByteArray(signedContent), new Org.BouncyCastle.Asn1.Asn1InputStream(padded).ReadObject().GetEncoded());
            // There must be exactly one signer and exactly one embedded certificate matching its
            // SignerID; Single throws otherwise.
            var signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            return signer.Verify(cms.GetCertificates().EnumerateMatches(signer.SignerID).Single());
        }

        /// <summary>
        /// A one-page PDF with the text and a correct cross-reference table.
        /// </summary>
        internal static byte[] Pdf(string text)
        {
            string stream = $"BT /F1 12 Tf 10 50 Td ({text}) Tj ET";
            string[] objects = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R >>", $"<< /Length {stream.Length} >>\nstream\n{stream}\nendstream" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new StringBuilder();
            // Each offset is taken before its object is appended, so the xref entry holds where "n
            // 0 obj" starts. For ASCII content the StringBuilder length equals the byte count.
            // Object 1 follows the 9-character header, giving 0000000009 00000 n plus space and
            // newline, a 20-byte entry.
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Append($"{pdf.Length:D10} 00000 n \n");
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the free-list head, so Size is the object count plus one (5 here);
            // startxref gives the offset of the xref keyword.
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n{offsets}trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
