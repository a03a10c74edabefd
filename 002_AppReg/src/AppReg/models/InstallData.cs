/*
 * Holds the data for one install or removal, read from JSON whose short keys map onto the
 * properties. BaseUrl joins the server address and secure port into an HTTPS root.
 */
using Newtonsoft.Json;

namespace AppReg.models
{
    public class InstallData
    {
        [JsonProperty("ip")]
        public string ServerAddress { get; set; }
        [JsonProperty("port")]
        public string ServerPort { get; set; }
        [JsonProperty("port_s")]
        public string ServerSecurePort { get; set; }
        [JsonProperty("mu")]
        public string ModuleUrl { get; set; }
        [JsonProperty("appname")]
        public string AppName { get; set; }
        [JsonProperty("vu")]
        public string VendorUrl { get; set; }
        [JsonProperty("devid")]
        public string DeviceId { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        [JsonProperty("l")]
        public string Login { get; set; }
        [JsonProperty("p")]
        public string Password { get; set; }
        [JsonProperty("sn")]
        public string SerialNo { get; set; }
        [JsonProperty("devaddr")]
        public string DeviceAddress { get; set; }
        /// <summary>
        /// Stays NULL when the JSON has no "v" key; a number such as 2 maps to HP.
        /// </summary>
        [JsonProperty("v")]
        public DeviceVendor Vendor { get; set; } = DeviceVendor.NULL;
        [JsonProperty("ca")]
        public string Certificate { get; set; }
        /// <summary>
        /// Has no JsonProperty, so Json.NET uses the name Install.
        /// </summary>
        public bool Install { get; set; }

        public string BaseUrl
        {
            get
            {
                return "https://" + ServerAddress + ":" + ServerSecurePort;
            }
        }
    }
}
