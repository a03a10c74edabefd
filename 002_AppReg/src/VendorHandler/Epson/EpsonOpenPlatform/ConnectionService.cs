/*
 * Sends an Epson Open Platform configuration to a device over HTTPS and turns every outcome into a
 * ConfigureResponse. DeviceCredentials computes the HTTP Basic header once per ConnectionService.
 * Configure serializes ConfigurationData to JSON, posts it with that header and a 30-second
 * timeout, and parses the reply with Read. Error statuses that carry a body go through Read the
 * same way, so error and reason reported by the device reach the caller unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using VendorHandler.Epson.EpsonOpenPlatform.Authentication;
using VendorHandler.Epson.EpsonOpenPlatform.Response;

namespace VendorHandler.Epson.EpsonOpenPlatform.Authentication
{
    /// <summary>
    /// Dane logowania administratora urządzenia (HTTP Basic).
    /// </summary>
    public class DeviceCredentials
    {
        public DeviceCredentials(string user, string password)
        {
            // Example: user "admin" and password "x" give "Basic YWRtaW46eA==", which is the
            // Base64 of "admin:x".
            AuthorizationHeader = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public string AuthorizationHeader { get; }
    }
}

namespace VendorHandler.Epson.EpsonOpenPlatform.Service
{
    /// <summary>
    /// Połączenie z urządzeniem Epson: konfiguracja wysyłana jako JSON na https://{adres}/openplatform/configure.
    /// Błędy nie są rzucane, tylko zwracane w ConfigureResponse (error, reason).
    /// </summary>
    public class ConnectionService
    {
        private readonly string address;
        private readonly DeviceCredentials credentials;

        public ConnectionService(string address, string user, string password)
        {
            this.address = address;
            credentials = new DeviceCredentials(user, password);
        }

        public ConfigureResponse Configure(ConfigurationData configurationData, bool restart)
        {
            try
            {
                // restart becomes a 0/1 query flag; for example, true gives
                // ".../openplatform/configure?restart=1".
                var request = (HttpWebRequest)WebRequest.Create($"https://{address}/openplatform/configure?restart={(restart ? 1 : 0)}");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers["Authorization"] = credentials.AuthorizationHeader;
                request.Timeout = 30000;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(configurationData));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (var response = request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Reached for HTTP error statuses that come with a response. If that body
                // deserializes to null, the exception message is used as the error instead.
                return Read(ex.Response) ?? new ConfigureResponse { error = ex.Message };
            }
            catch (Exception ex)
            {
                // Any other failure, such as no connection, a timeout or a TLS error, gets reason
                // "connection", which sets it apart from replies parsed from the device.
                return new ConfigureResponse { error = ex.Message, reason = "connection" };
            }
        }

        private static ConfigureResponse Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<ConfigureResponse>(reader.ReadToEnd());
            }
        }
    }
}
