/*
 * Exercises the ELDATIA pack exports (verify, dispense, destroy, sample and the two undos) and the
 * bulk submit and result calls against a local HTTPS service on port 18951. The lazily built
 * Service issues a fresh localhost certificate, makes it trusted and hands
 * ELDATIAEndpoint.Register nine serials for one GTIN; each helper forces it before calling. Call
 * and Undo fill the long positional argument lists and return error code, state, state reason and
 * error description as one tuple, so a test compares a whole outcome at once. Pack state persists
 * between tests, so each test works on serials no other test changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using dorleNor.Common.Library.ELDATIA;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// Runs the ELDATIA exports and bulk calls against the verification service stand-in (stubs/ELDATIAEndpoint)
    /// over TLS with the client certificate.
    /// </summary>
    public class ELDATIATests
    {
        /// <summary>
        /// Every call names this GTIN with batch P1 and expiry 271231, matching the registered
        /// packs; the port in Url is the one Service passes to Register.
        /// </summary>
        private const string Gtin = "05901234567890", Url = "https://localhost:18951/";

        /// <summary>
        /// Lazy runs the setup once, on the first Value access. Its true result only tells callers
        /// that it ran. An exception from the factory is cached and rethrown to every later test.
        /// </summary>
        private static readonly Lazy<bool> Service = new Lazy<bool>(() =>
        {
            var pair = CertificateTests.TlsPair("CN=localhost,O=" + Guid.NewGuid());
            string certificate = Path.GetTempFileName();
            File.WriteAllText(certificate, pair.certificate);
            // cert-sync with --user adds the certificate to the user's trust store; waiting for it
            // to exit puts that trust in place before the first TLS handshake.
            Process.Start(new ProcessStartInfo("cert-sync", "--user " + certificate) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            // The server key comes from the same pair packed as PKCS#12 with password p. Serials
            // are built as GTIN/batch/expiry/serial, so i = 1 gives 05901234567890/P1/271231/SN001
            // and the range ends at SN009.
            new ELDATIAEndpoint.Register(18951, new X509Certificate2(Convert.FromBase64String(CertificateTests.P12(pair, "p")), "p"), "apteka-1", "jan", "haslo",
                Enumerable.Range(1, 9).Select(i => $"{Gtin}/P1/271231/SN00{i}"));
            return true;
        });

        /// <summary>
        /// Matches ELDATIAVerify, ELDATIADispense, ELDATIADestroy and ELDATIASimple, so Call can
        /// take any of them as a method group.
        /// </summary>
        private delegate bool Operation(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId,
            string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password,
            out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN);

        /// <summary>
        /// The operation must return true, with errorDesc as the failure message, and must yield an
        /// NMVS operation id. Register-level refusals such as an unknown pack still pass these
        /// checks and show only in the returned code and description.
        /// </summary>
        private static (string errorCode, string state, string stateReason, string errorDesc) Call(Operation operation, string serialNumber, string operationId, string password = "haslo")
        {
            Assert.True(Service.Value);
            Assert.True(operation(true, Gtin, "271231", serialNumber, "P1", operationId, "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", password,
                out string nmvsOperationId, out _, out _, out string errorDesc, out string errorCode, out string state, out string stateReason, out _, out _), errorDesc);
            Assert.NotEmpty(nmvsOperationId);
            return (errorCode, state, stateReason, errorDesc);
        }

        /// <summary>
        /// simple selects ELDATIAUndoSimple, otherwise ELDATIAUndoDispense; each undo gets a fresh
        /// operation id of its own and names the reversed operation through undoOperationId.
        /// </summary>
        private static (string errorCode, string state, string stateReason, string errorDesc) Undo(bool simple, string serialNumber, string undoOperationId)
        {
            Assert.True(Service.Value);
            string errorDesc, errorCode, state, stateReason;
            Assert.True(simple
                ? ExportELDATIA.ELDATIAUndoSimple(true, Gtin, "271231", serialNumber, "P1", Guid.NewGuid().ToString(), undoOperationId, "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                    out _, out _, out _, out errorDesc, out errorCode, out state, out stateReason, out _, out _)
                : ExportELDATIA.ELDATIAUndoDispense(true, Gtin, "271231", serialNumber, "P1", Guid.NewGuid().ToString(), undoOperationId, "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                    out _, out _, out _, out errorDesc, out errorCode, out state, out stateReason, out _, out _), errorDesc);
            return (errorCode, state, stateReason, errorDesc);
        }

        [Fact]
        public void ELDATIAVerify_GivesPackState_OrRegisterErrorForUnknownPackAndWrongPassword()
        {
            Assert.Equal(("NMVS_SUCCESS", "ACTIVE", null, null), Call(ExportELDATIA.ELDATIAVerify, "SN001", "v-1"));
            Assert.Equal(("NMVS_NC_PCK_01", null, null, $"Nieznane opakowanie: {Gtin}, SN099."), Call(ExportELDATIA.ELDATIAVerify, "SN099", "v-2"));
            // The wrong password zle still returns true; the authentication failure shows only as
            // NMVS_FE_AU_01.
            Assert.Equal(("NMVS_FE_AU_01", null, null, "Nieprawidłowe dane uwierzytelniające."), Call(ExportELDATIA.ELDATIAVerify, "SN001", "v-3", "zle"));

            // A four-digit expiry makes the export itself return false, with a message naming the
            // expected RRMMDD format, instead of an NMVS code.
            Assert.False(ExportELDATIA.ELDATIAVerify(true, Gtin, "2712", "SN001", "P1", "v-4", "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                out _, out _, out _, out string errorDesc, out _, out _, out _, out _, out _));
            Assert.Equal("Nieprawidłowa data ważności '2712' (oczekiwany format RRMMDD).", errorDesc);
        }

        [Theory]
        [InlineData("SN002")]
        [InlineData("SN003")]
        public void ELDATIADispense_ThenUndoDispense_RestoresPack(string serialNumber)
        {
            string operationId = Guid.NewGuid().ToString();
            Assert.Equal(("NMVS_SUCCESS", "INACTIVE", "SUPPLIED", null), Call(ExportELDATIA.ELDATIADispense, serialNumber, operationId));
            // A second dispense under a new operation id is refused with NMVS_NC_PCK_22 because
            // the pack is already inactive as SUPPLIED.
            Assert.Equal(("NMVS_NC_PCK_22", "INACTIVE", "SUPPLIED", "Opakowanie jest nieaktywne (SUPPLIED)."), Call(ExportELDATIA.ELDATIADispense, serialNumber, Guid.NewGuid().ToString()));
            Assert.Equal(("NMVS_SUCCESS", "ACTIVE", null, null), Undo(false, serialNumber, operationId));
            // Repeating the same undo fails with NMVS_NC_PCK_19, so an operation can be reversed
            // only once.
            Assert.Equal("NMVS_NC_PCK_19", Undo(false, serialNumber, operationId).errorCode);
        }

        [Fact]
        public void ELDATIADestroy_IsFinal()
        {
            string operationId = Guid.NewGuid().ToString();
            Assert.Equal(("NMVS_SUCCESS", "INACTIVE", "DESTROYED", null), Call(ExportELDATIA.ELDATIADestroy, "SN004", operationId));
            // A destroyed pack can be neither undone (NMVS_NC_PCK_19) nor dispensed
            // (NMVS_NC_PCK_22).
            Assert.Equal("NMVS_NC_PCK_19", Undo(false, "SN004", operationId).errorCode);
            Assert.Equal("NMVS_NC_PCK_22", Call(ExportELDATIA.ELDATIADispense, "SN004", Guid.NewGuid().ToString()).errorCode);
        }

        [Fact]
        public void ELDATIASimple_ThenUndoSimple_RestoresPack()
        {
            string operationId = Guid.NewGuid().ToString();
            Assert.Equal(("NMVS_SUCCESS", "INACTIVE", "SAMPLE", null), Call(ExportELDATIA.ELDATIASimple, "SN005", operationId));
            Assert.Equal(("NMVS_SUCCESS", "ACTIVE", null, null), Undo(true, "SN005", operationId));
        }

        [Fact]
        public void SubmitBulkTransaction_ThenRequestBulkTransactionResult_GivesEachItem()
        {
            Assert.True(Service.Value);
            // The first item is a registered pack. The second has an unregistered serial and a
            // lower-case operation type, which the results report upper-cased as G130.
            var items = new List<BulkData>
            {
                new BulkData { OperationType = "G120", IsGTIN = true, ProductNumber = Gtin, ExpirationDate = "271231", SerialNumber = "SN006", Batch = "P1", OperationId = "b-1", UndoOperationId = "x" },
                new BulkData { OperationType = "g130", IsGTIN = true, ProductNumber = Gtin, ExpirationDate = "271231", SerialNumber = "SN098", Batch = "P1", OperationId = "b-2" }
            };
            Assert.True(ELDATIAServiceProxy.SubmitBulkTransaction(items, "bulk-1", "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                out string bulkId, out _, out _, out string errorDesc, out string errorCode), errorDesc);
            Assert.Equal("NMVS_SUCCESS", errorCode);

            Assert.True(ELDATIAServiceProxy.RequestBulkTransactionResult(bulkId, "res-1", "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                out _, out _, out _, out errorDesc, out errorCode, out List<BulkItemResult> results), errorDesc);
            // Results come in submission order, each with its client operation id; the unknown
            // serial gets state UNKNOWN and NMVS_NC_PCK_01 while the request as a whole succeeds.
            Assert.Equal(new[] { ("G120", "SN006", "INACTIVE", "NMVS_SUCCESS", "b-1"), ("G130", "SN098", "UNKNOWN", "NMVS_NC_PCK_01", "b-2") },
                results.Select(x => (x.OperationType, x.SerialNumber, x.State, x.ErrorCode, x.ClientOperationId)));

            // An unknown bulk id still returns true and is reported as NMVS_FE_TX_01.
            Assert.True(ELDATIAServiceProxy.RequestBulkTransactionResult("nieznany", "res-2", "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                out _, out _, out _, out errorDesc, out errorCode, out _));
            Assert.Equal(("NMVS_FE_TX_01", "Nieznana transakcja: nieznany."), (errorCode, errorDesc));

            // An operation type outside the supported range makes the submit itself return false,
            // with a message naming that type.
            Assert.False(ELDATIAServiceProxy.SubmitBulkTransaction(new List<BulkData> { new BulkData { OperationType = "G140" } }, "bulk-2", "apteka 1.0", Url, 0, UniversalSignTests.P12.Value, "haslo", "apteka-1", "jan", "haslo",
                out _, out _, out _, out errorDesc, out _));
            Assert.Equal("Operacja 'G140' jest poza obsługiwanym zakresem.", errorDesc);
        }
    }
}
