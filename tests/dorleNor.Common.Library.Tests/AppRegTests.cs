/*
 * Drives the AppReg program end to end and checks the JSON result it prints. Run writes an install
 * request to a temporary file, calls the program's entry point on it while capturing the console,
 * and parses what was printed. The vendor theory starts a device for each vendor id on its own
 * port, installs and then removes the app, and checks that a wrong password, an untrusted device
 * certificate and a port with nothing listening all fail. A second test works against the device
 * folders that settingcmd reads, and a third sends an unsupported vendor id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class AppRegTests
    {
        /// <summary>
        /// A device certificate that this machine does not trust (the trusted one is P1Tests.ServerCertificate).
        /// </summary>
        private static readonly Lazy<X509Certificate2> UntrustedCertificate = new Lazy<X509Certificate2>(() =>
        {
            var pair = CertificateTests.TlsPair("CN=localhost");
            // The P12 comes back as Base64 and must be opened with the same password, "dev", that
            // it was built with.
            return new X509Certificate2(Convert.FromBase64String(CertificateTests.P12(pair, "dev")), "dev");
        });

        /// <summary>
        /// Runs AppReg's Main on an InstallData file and returns its InstallResult.
        /// </summary>
        private static JObject Run(string address, int vendor, string password, bool install, string certificate = null)
        {
            // GetTempFileName creates an empty file with a unique name, which the next call
            // overwrites with the request.
            string path = Path.GetTempFileName();
            // "Install" set to true registers the app and false removes it, as the tests below
            // show; a null certificate is written as a JSON null under "ca".
            File.WriteAllText(path, new JObject
            {
                ["ip"] = "10.0.0.1", ["port"] = "80", ["port_s"] = "443", ["mu"] = "scan", ["appname"] = "Skanowanie dokumentów", ["vu"] = "app",
                ["devid"] = "D1", ["id"] = "42", ["uuid"] = "u-1", ["l"] = "admin", ["p"] = password, ["devaddr"] = address,
                ["v"] = vendor, ["ca"] = certificate, ["Install"] = install
            }.ToString());
            var output = new StringWriter();
            // Console.SetOut swaps the writer for the whole process, so whatever Main prints goes
            // into output; the finally block puts the old writer back even when Invoke or the JSON
            // parse throws.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The entry point's single string[] parameter has to be wrapped in an object[],
                // because Invoke takes its arguments as an array; the cast to int relies on Main
                // returning an exit code.
                int rc = (int)typeof(AppReg.models.InstallData).Assembly.EntryPoint.Invoke(null, new object[] { new[] { path } });
                var result = JObject.Parse(output.ToString());
                // The exit code must agree with the printed result: 0 when Result is true, 1 when
                // it is false.
                Assert.Equal((bool)result["Result"] ? 0 : 1, rc);
                return result;
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Each vendor id gets its own port, 18600 plus the id, so id 2 listens on 18602. The last
        /// argument is the message expected when the admin password is wrong.
        /// </summary>
        [Theory]
        [InlineData("epson", 1, "Niepowodzenie konfiguracji urządzenia: unauthorized")]
        [InlineData("xerox", 0, "The remote server returned an error: (401) Unauthorized.")]
        [InlineData("hp", 2, "The remote server returned an error: (401) Unauthorized.")]
        public void RegisterApp_ThenRemoveApp_OnDevice(string vendor, int vendorId, string wrongPasswordMessage)
        {
            var device = new Devices.Device(vendor, 18600 + vendorId, "haslo", P1Tests.ServerCertificate.Value);
            try
            {
                string address = "localhost:" + (18600 + vendorId);
                // Only vendor id 2 is given a CA certificate, so only that vendor is expected to
                // hold one certificate after the install.
                string certificate = vendor == "hp" ? CertificateTests.TlsPair("CN=ca").certificate : null;
                Assert.True((bool)Run(address, vendorId, "haslo", true, certificate)["Result"]);
                Assert.Single(device.Apps);
                Assert.Equal(certificate == null ? 0 : 1, device.Certificates.Count);

                // Removing with the same certificate must clear both the app and the certificate
                // from the device.
                Assert.True((bool)Run(address, vendorId, "haslo", false, certificate)["Result"]);
                Assert.Empty(device.Apps);
                Assert.Empty(device.Certificates);

                var wrong = Run(address, vendorId, "zle", true);
                Assert.False((bool)wrong["Result"]);
                Assert.Equal(wrongPasswordMessage, (string)wrong["Message"]);
            }
            finally
            {
                // Stopping in finally frees the port, so that the second device below can bind to
                // the same port even after a failed assert.
                device.Stop();
            }

            // The same vendor and port again, but the device presents a certificate that this
            // machine does not trust. The install must fail and leave no app on the device.
            device = new Devices.Device(vendor, 18600 + vendorId, "haslo", UntrustedCertificate.Value);
            try
            {
                Assert.False((bool)Run("localhost:" + (18600 + vendorId), vendorId, "haslo", true)["Result"]);
                Assert.Empty(device.Apps);
            }
            finally
            {
                device.Stop();
            }

            // No device is started on port 18699 in these tests, so the install cannot reach
            // anything and must fail.
            Assert.False((bool)Run("localhost:18699", vendorId, "haslo", true)["Result"]);
        }

        [Fact]
        public void RegisterApp_ThenRemoveApp_OnBrotherSettingFiles()
        {
            // settingcmd treats a folder under devices/ named by IP as a reachable device, whose
            // admin password is held in the file "password".
            string device = Path.Combine(Path.GetDirectoryName(typeof(AppReg.models.InstallData).Assembly.Location), "Tools\\Brother\\SettingCommand", "devices", "127.0.0.5");
            Directory.CreateDirectory(device);
            File.WriteAllText(Path.Combine(device, "password"), "haslo");
            // The menu holds one blank application entry and the CA certificate list holds a
            // single null slot for the install to fill.
            string setting = "{\"settings\":{\"administrator\":{\"solutions\":{\"solutions_application_entry\":{\"menu\":["
                + "{\"application_id\":\"\",\"display_name\":\"\",\"url\":\"\",\"argument\":\"\"}]}}},\"network\":{\"certificate\":{\"ca_certificate\":[null]}}}}";
            File.WriteAllText(Path.Combine(device, "Setting.json"), setting);
            string certificate = CertificateTests.TlsPair("CN=ca").certificate;

            // The app id is built from the request's id 42. The certificate ends up in
            // ca_certificate1.bin, which shows that the entry AppReg wrote carries certificate_id
            // 1.
            Assert.True((bool)Run("127.0.0.5", 5, "haslo", true, certificate)["Result"]);
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(device, "Setting.json")));
            Assert.Equal("xpressscan_42", (string)settings.SelectToken("settings.administrator.solutions.solutions_application_entry.menu[0].application_id"));
            Assert.Equal(certificate, File.ReadAllText(Path.Combine(device, "ca_certificate1.bin")));

            // Removal blanks application_id again. It also gives the certificate entry an empty
            // content_file, which is why settingcmd deletes the .bin file.
            Assert.True((bool)Run("127.0.0.5", 5, "haslo", false, certificate)["Result"]);
            settings = JObject.Parse(File.ReadAllText(Path.Combine(device, "Setting.json")));
            Assert.Equal("", (string)settings.SelectToken("settings.administrator.solutions.solutions_application_entry.menu[0].application_id"));
            Assert.False(File.Exists(Path.Combine(device, "ca_certificate1.bin")));

            // A free (null) slot before the device's certificate entry.
            File.WriteAllText(Path.Combine(device, "Setting.json"), setting.Replace("[null]", "[null,{\"certificate_id\":2,\"content_file\":\"ca_certificate2.bin\"}]"));
            File.WriteAllText(Path.Combine(device, "ca_certificate2.bin"), certificate);
            // The certificate entry sits behind a null slot here, and removal must still find it
            // and delete its file.
            Assert.True((bool)Run("127.0.0.5", 5, "haslo", false, certificate)["Result"]);
            Assert.False(File.Exists(Path.Combine(device, "ca_certificate2.bin")));

            Assert.StartsWith("Błąd komendy retrieve", (string)Run("127.0.0.5", 5, "zle", true, certificate)["Message"]);
            Assert.StartsWith("Błąd komendy retrieve", (string)Run("127.0.0.9", 5, "haslo", true, certificate)["Message"]);
        }

        [Fact]
        public void Main_UnsupportedVendor_AnswersFailedInstallResult()
        {
            var result = Run("127.0.0.1", 7, "haslo", true);
            Assert.False((bool)result["Result"]);
            // Vendor id 7 is refused, and the message names that vendor.
            Assert.Contains("LEXMARK", (string)result["Message"]);
        }
    }
}
