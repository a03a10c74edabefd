/*
 * Object model for the JSON that configures an Epson Open Platform device in one request, and for
 * the device's reply. ConfigurationData groups the server connection settings, the access-control
 * users and the network share switch into one tree, even though its nested types sit in several
 * namespaces. ConnectionService serializes this tree with Newtonsoft.Json as the request body, so
 * the property names shown here become the JSON field names, and it reads the reply back into
 * ConfigureResponse.
 */
using VendorHandler.Epson.EpsonOpenPlatform.AccessControl;

namespace VendorHandler.Epson.EpsonOpenPlatform
{
    /// <summary>
    /// Konfiguracja urządzenia Epson Open Platform wysyłana jednym żądaniem.
    /// </summary>
    public class ConfigurationData
    {
        public OpenPlatform.OpenPlatformSettings OpenPlatformSettings { get; set; }

        public AccessControlSettings AccessControlSettings { get; set; }

        public Services Services { get; set; }
    }

    public class Services
    {
        public MSNetwork MSNetwork { get; set; }
    }

    public class MSNetwork
    {
        /// <summary>
        /// This is an integer, not a bool, so it is serialized as a JSON number.
        /// </summary>
        public int UseMSNWShare { get; set; }
    }
}

namespace VendorHandler.Epson.EpsonOpenPlatform.OpenPlatform
{
    public class OpenPlatformSettings
    {
        public ServerConnection ServerConnection { get; set; }
    }

    public class ServerConnection
    {
        public ServerSettings[] ServerSettings { get; set; }

        public int VerifyCertForBrowser { get; set; }

        public int EnableQuotaManagement { get; set; }

        public string DeviceConfigTag { get; set; }

        public int LogLimitOperation { get; set; }
    }

    public class ServerSettings
    {
        public string InitialWebPageURL { get; set; }

        public string RepresentativeWebPageURL { get; set; }

        public string AccessToken { get; set; }

        public string NotificationURL { get; set; }

        public int NotificationTimeout { get; set; }
    }
}

namespace VendorHandler.Epson.EpsonOpenPlatform.AccessControl
{
    public class AccessControlSettings
    {
        public int AccessControlBasic { get; set; }

        public AccessControlUserSetting[] AccessControlUserSetting { get; set; }
    }

    public class AccessControlUserSetting
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string[] FuncControlFlag { get; set; }
    }
}

namespace VendorHandler.Epson.EpsonOpenPlatform.Response
{
    /// <summary>
    /// Odpowiedź urządzenia na konfigurację: config_tag potwierdza przyjętą konfigurację, error i reason opisują błąd.
    /// </summary>
    public class ConfigureResponse
    {
        /// <summary>
        /// The lowercase names match the reply's JSON fields directly. ConnectionService also fills
        /// error itself, and sets reason to "connection", when no reply can be read, so a non-null
        /// error does not always come from the device.
        /// </summary>
        public string config_tag { get; set; }

        public string error { get; set; }

        public string reason { get; set; }
    }
}
