/*
 * Tests the queue receive and delete exports against a local queue emulator that serves HTTPS and
 * accepts OAuth, with tokens coming from a local token endpoint. Services starts both of them once
 * per process. Queue creates a fresh queue with a shared key and fills it. Receive then reads that
 * queue through ExportAzureStorageQueue, with the client secret and the certificate P12.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Azure.Storage;
using Azure.Storage.Queues;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    /// <summary>
    /// Runs against Azurite (OAuth over HTTPS) started here, with the Entra ID token stand-in as Azure.Identity's authority.
    /// </summary>
    public class AzureStorageQueueTests
    {
        private const string ServiceUri = "https://localhost:10091/devstoreaccount1";
        private const string EmulatorKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        /// <summary>
        /// Lazy means the certificate, the emulator and the token endpoint are set up once per test
        /// process, whichever test reaches them first.
        /// </summary>
        private static readonly Lazy<bool> Services = new Lazy<bool>(() =>
        {
            // A random O= value gives this run a certificate with a subject of its own.
            var pair = CertificateTests.TlsPair("CN=localhost,O=" + Guid.NewGuid());
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "cert.pem"), pair.certificate);
            File.WriteAllText(Path.Combine(dir, "key.pem"), pair.privateKey);
            // The certificate is handed to cert-sync with --user and waited for, before the
            // emulator starts serving HTTPS with it.
            Process.Start(new ProcessStartInfo("cert-sync", "--user " + Path.Combine(dir, "cert.pem")) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            var azurite = Process.Start(new ProcessStartInfo("azurite-queue",
                $"--oauth basic --cert {dir}/cert.pem --key {dir}/key.pem --queuePort 10091 --location {dir} --skipApiVersionCheck --silent") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The emulator is killed when the test process exits; nothing else stops it.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => azurite.Kill();

            new EntraToken.TokenEndpoint(18790, new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(CertificateTests.P12(pair, "p")), "p"), "tenant-1", "client-1", "sekret");
            // Azure.Identity reads AZURE_AUTHORITY_HOST, so the token requests go to the endpoint
            // on port 18790 that was started just above.
            Environment.SetEnvironmentVariable("AZURE_AUTHORITY_HOST", "https://localhost:18790/");
            // Nothing checks that the processes are ready; the three-second pause is all the
            // start-up time they get.
            Thread.Sleep(3000);
            return true;
        });

        private static string Queue(params string[] messages)
        {
            Assert.True(Services.Value);
            // The "N" format gives 32 lowercase hex digits with no hyphens, so the name is a valid
            // queue name that no other test uses.
            string name = "q" + Guid.NewGuid().ToString("N");
            // The shared key is used only to create and fill the queue; the code under test signs
            // in with OAuth.
            var queue = new QueueClient(new Uri(ServiceUri + "/" + name), new StorageSharedKeyCredential("devstoreaccount1", EmulatorKey));
            queue.Create();
            foreach (var message in messages)
            {
                queue.SendMessage(message);
            }

            return name;
        }

        private static JArray Receive(string queue, int maxMessages, int visibilityTimeout)
        {
            Assert.True(ExportAzureStorageQueue.ReceiveMessages(ServiceUri, queue, UniversalSignTests.P12.Value, "haslo", "tenant-1", "client-1", "sekret",
                10000, visibilityTimeout, maxMessages, out string errorDesc, out string messages), errorDesc);
            return JArray.Parse(messages);
        }

        [Fact]
        public void ReceiveMessages_HonoursMaxMessagesAndVisibilityTimeout()
        {
            var queue = Queue("pierwsza", "druga", "trzecia");

            var first = Receive(queue, 2, 60);
            Assert.Equal(new[] { "pierwsza", "druga" }, first.Select(x => (string)x["MessageText"]));
            Assert.Equal(new[] { "trzecia" }, Receive(queue, 32, 60).Select(x => (string)x["MessageText"]));
            // The first two messages are still hidden for their 60-second visibility timeout and
            // the third was just received, so nothing is left to receive.
            Assert.Empty(Receive(queue, 32, 60));
        }

        [Fact]
        public void DeleteMessage_RemovesMessageFromQueue()
        {
            var queue = Queue("do usunięcia", "zostaje");
            // A one-second visibility timeout lets the message that is not deleted come back
            // quickly.
            var received = Receive(queue, 2, 1);

            Assert.True(ExportAzureStorageQueue.DeleteMessage(ServiceUri, queue, UniversalSignTests.P12.Value, "haslo", "tenant-1", "client-1", "sekret",
                10000, (string)received[0]["MessageId"], (string)received[0]["PopReceipt"], out string errorDesc), errorDesc);
            // The two seconds outlast that one-second timeout, so "zostaje" is visible again while
            // the deleted message stays gone.
            Thread.Sleep(2000);
            Assert.Equal(new[] { "zostaje" }, Receive(queue, 32, 60).Select(x => (string)x["MessageText"]));
        }

        [Theory]
        [InlineData("", "sekret", 10, "Brak wartości dla nazwy kolejki")]
        [InlineData("q", "sekret", 33, "Błędna wartość liczby wiadomości do pobrania (dopuszczalny zakres 1 - 32)")]
        [InlineData("q", "zle", 10, "ClientSecretCredential authentication failed")]
        public void ReceiveMessages_BadParametersOrSecret_GiveProxyMessage(string queueName, string secret, int maxMessages, string expected)
        {
            // The token endpoint must be running for the wrong-secret case to fail at
            // authentication.
            Assert.True(Services.Value);
            // The proxy is called directly here, with its own order of arguments. The cases are an
            // empty queue name, 33 messages against the 1 to 32 limit, and a wrong secret; each
            // must fail and leave messages null.
            Assert.False(AzureStorageQueueProxy.ReceiveMessages(ServiceUri, queueName, "tenant-1", "client-1", secret, UniversalSignTests.P12.Value, "haslo",
                10000, maxMessages, null, out string errorDesc, out string messages));
            Assert.Contains(expected, errorDesc);
            Assert.Null(messages);
        }
    }
}
