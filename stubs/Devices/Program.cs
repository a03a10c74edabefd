// Stand-ins for the Epson, Xerox and HP devices that AppReg registers applications on: one HTTPS
// server on this machine per device (TLS with the given server certificate), checking the device
// password (HTTP Basic) and keeping which applications are registered:
//   epson - POST /openplatform/configure (Open Platform configuration, JSON)
//   xerox - /webservices/registration (GET list, POST register, DELETE ?name&checksum) and
//           GET /webservices/deviceconfiguration/information (XML)
//   hp    - GET /oxpd/discovery, GET /oxpd/ui/profile, POST /oxpd/ui/buttons,
//           DELETE /oxpd/ui/buttons/{id}, POST /oxpd/certificates[/remove] (JSON)
// GET /apps lists the registered applications (name and checksum or title); it and the OXPd discovery need no password.
// Usage: Devices.exe epson|xerox|hp <port> <device password> <server P12 file> <P12 password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VendorHandler.Epson.EpsonOpenPlatform;
using Xerox.EIP.DeviceConfiguration;
using Xerox.EIP.Registration;

namespace Devices
{
    public class Device
    {
        private readonly string vendor;
        private readonly string password;
        private readonly TcpListener listener;

        /// <summary>
        /// Registered applications: name (Epson: initial page, Xerox: registration name, HP: button id) and
        /// checksum (Epson: configuration tag, HP: button title).
        /// </summary>
        public Dictionary<string, string> Apps { get; } = new Dictionary<string, string>();

        public List<string> Certificates { get; } = new List<string>();

        public static void Main(string[] args)
        {
            new Device(args[0], int.Parse(args[1]), args[2], new X509Certificate2(args[3], args[4]));
            Console.WriteLine($"{args[0]} device listening on https://localhost:{args[1]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public Device(string vendor, int port, string password, X509Certificate2 certificate)
        {
            this.vendor = vendor;
            this.password = password;
            listener = Stubs.StubServer.StartTls(port, certificate, null, Serve);
        }

        public void Stop() => listener.Stop();

        private void Serve(SslStream ssl)
        {
            var (method, uri, headers, body) = Stubs.StubServer.ReadHttpRequest(ssl);
            var (status, contentType, content) = uri.AbsolutePath == "/apps" ? (200, "application/json", JsonConvert.SerializeObject(Apps))
                : uri.AbsolutePath == "/oxpd/discovery" || Authorized(headers) ? Answer(method, uri, body)
                : (401, "application/json", "{\"error\":\"unauthorized\",\"reason\":\"Nieprawidłowe hasło administratora\"}");
            Stubs.StubServer.WriteHttpResponse(ssl, status, contentType, content);
        }

        private bool Authorized(Dictionary<string, string> headers)
        {
            if (!headers.TryGetValue("Authorization", out string authorization) || !authorization.StartsWith("Basic "))
            {
                return false;
            }

            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            return credentials.Substring(credentials.IndexOf(':') + 1) == password;
        }

        private (int, string, string) Answer(string method, Uri uri, string body)
        {
            lock (Apps)
            {
                string route = vendor + " " + method + " " + uri.AbsolutePath;
                switch (route)
                {
                    case "epson POST /openplatform/configure":
                        var configuration = JsonConvert.DeserializeObject<ConfigurationData>(body).OpenPlatformSettings.ServerConnection;
                        Apps.Clear();
                        string page = configuration.ServerSettings[0]?.InitialWebPageURL;
                        if (!string.IsNullOrEmpty(page))
                        {
                            Apps[page] = configuration.DeviceConfigTag;
                        }

                        return (200, "application/json", JsonConvert.SerializeObject(new { config_tag = configuration.DeviceConfigTag }));
                    case "xerox GET /webservices/registration":
                        return (200, "text/xml", Xml(Apps.Select(x => new RegistrationInfo { name = x.Key, checksum = x.Value }).ToArray()));
                    case "xerox POST /webservices/registration":
                        var entry = ((PutRegistrationRequest)new XmlSerializer(typeof(PutRegistrationRequest)).Deserialize(new StringReader(body))).entry;
                        Apps[entry.Name] = DALOffice.Utils.MD5Ex.ComputeMd5String(entry.Url);
                        return (200, "text/xml", Xml(new PutRegistrationResponse { checksum = Apps[entry.Name] }));
                    case "xerox DELETE /webservices/registration":
                        var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                        if (!Apps.TryGetValue(query["name"] ?? "", out string checksum) || checksum != query["checksum"])
                        {
                            return (404, "text/xml", "");
                        }

                        Apps.Remove(query["name"]);
                        return (200, "text/xml", "");
                    case "xerox GET /webservices/deviceconfiguration/information":
                        string information = Xml(new DeviceInformation { EIP = new DeviceInformationEIP { EIPBrowsers = new DeviceInformationEIPBrowsers { EIPBrowsersSupported = new List<string> { "firstGenEIPBrowser", "secondGenEIPBrowser" } } } });
                        return (200, "text/xml", Xml(new DeviceInformationResponse { Information = information }));
                    case "hp GET /oxpd/discovery":
                        return (200, "application/json", "{\"Services\":{\"UIConfiguration\":\"/oxpd/ui\",\"CertificateManagement\":\"/oxpd/certificates\"}}");
                    case "hp GET /oxpd/ui/profile":
                        return (200, "application/json", "{\"buttonIconWidth\":64,\"buttonIconHeight\":64}");
                    case "hp POST /oxpd/ui/buttons":
                        var button = JObject.Parse(body);
                        Apps[(string)button["id"]] = (string)button["title"][0]["value"];
                        return (200, "application/json", "{}");
                    case "hp POST /oxpd/certificates":
                        Certificates.Add((string)JObject.Parse(body)["certificate"]);
                        return (200, "application/json", "{}");
                    case "hp POST /oxpd/certificates/remove":
                        Certificates.Remove((string)JObject.Parse(body)["certificate"]);
                        return (200, "application/json", "{}");
                }

                if (route.StartsWith("hp DELETE /oxpd/ui/buttons/") && Apps.Remove(Uri.UnescapeDataString(uri.AbsolutePath.Substring(17))))
                {
                    return (200, "application/json", "{}");
                }

                return (404, "application/json", "{\"error\":\"not found\"}");
            }
        }

        private static string Xml(object value)
        {
            var stream = new MemoryStream();
            new XmlSerializer(value.GetType()).Serialize(stream, value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
