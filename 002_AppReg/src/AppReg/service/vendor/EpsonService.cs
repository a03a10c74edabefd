/*
 * Registers or removes the app on a device by sending it one configuration through
 * ConnectionService. RegisterApp and RemoveApp both call configure, which fills open platform
 * server settings, an access control user and a network share flag. Removal sends the same
 * structure with blank URLs, token and user. Success is judged by the device returning a config
 * tag equal to an MD5 token derived from the device id. A failure message is kept in error for
 * GetErrorMessage.
 */
using AppReg.models;
using log4net;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using VendorHandler.Epson.EpsonOpenPlatform;
using VendorHandler.Epson.EpsonOpenPlatform.AccessControl;
using VendorHandler.Epson.EpsonOpenPlatform.Authentication;
using VendorHandler.Epson.EpsonOpenPlatform.OpenPlatform;
using VendorHandler.Epson.EpsonOpenPlatform.Response;
using VendorHandler.Epson.EpsonOpenPlatform.Service;
using OpenPlatform = VendorHandler.Epson.EpsonOpenPlatform.OpenPlatform;

namespace AppReg.service.vendor
{
    public class EpsonService : IVendorService
    {
        private const string AccessUserName = "elvelixScan";
        private const string AccessUserPass = "<ACCESS_USER_PASSWORD>";
        private static readonly ILog log = LogManager.GetLogger(typeof(EpsonService));
        /// <summary>
        /// Set only on failure and never cleared, so read it only after a false return.
        /// </summary>
        private string error = "";

        public string GetErrorMessage()
        {
            return error;
        }

        public bool RegisterApp(Device device, InstallData data)
        {
            return configure(true, device, data);
        }

        public bool RemoveApp(Device device, InstallData data)
        {
            return configure(false, device, data);
        }

        private bool configure(bool install, Device device, InstallData data)
        {
            // Replaces the process-wide callback, so from here on every HTTPS call in the process
            // rejects certificates with any policy error.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ConnectionService connectionService = new ConnectionService(device.Address, "", data.Password);
            // This hash goes into both AccessToken and DeviceConfigTag and is compared with the
            // returned config_tag below. On removal AccessToken is blank, but the tag still
            // carries the hash.
            string accessToken = DALOffice.Utils.MD5Ex.ComputeMd5String("elvelix_scan_" + data.DeviceId);
            string url = string.Format("https://{0}:{1}/{2}/default", data.ServerAddress, data.ServerSecurePort, data.VendorUrl);

            // Only index 0 of each array is filled; the other slots are sent as null entries.
            OpenPlatform.ServerSettings[] serverSettings = new OpenPlatform.ServerSettings[2];
            AccessControlUserSetting[] userSettings = new AccessControlUserSetting[10];

            ConfigurationData configData;

            if (install)
            {
                serverSettings[0] = new OpenPlatform.ServerSettings()
                {
                    InitialWebPageURL = url + "/index?id=" + data.DeviceId,
                    RepresentativeWebPageURL = url + "/app-list",
                    AccessToken = accessToken,
                    NotificationURL = url + "/notify?id=" + data.DeviceId,
                    NotificationTimeout = 10
                };

                // The account and its allowed functions are written only on install.
                userSettings[0] = new AccessControlUserSetting
                {
                    UserName = AccessUserName,
                    Password = AccessUserPass,
                    FuncControlFlag = new[] { "copy", "fax", "scan", "mem_print", "com_print", "color_print" }
                };
            }
            else
            {
                serverSettings[0] = new OpenPlatform.ServerSettings()
                {
                    InitialWebPageURL = "",
                    RepresentativeWebPageURL = "",
                    AccessToken = "",
                    NotificationURL = "",
                    NotificationTimeout = 10
                };

                userSettings[0] = new AccessControlUserSetting
                {
                    UserName = "",
                    Password = "",
                    FuncControlFlag = new string[0]
                };
            }

            configData = new ConfigurationData();

            configData.OpenPlatformSettings = new OpenPlatform.OpenPlatformSettings()
            {
                ServerConnection = new OpenPlatform.ServerConnection()
                {
                    ServerSettings = serverSettings,
                    VerifyCertForBrowser = 0,
                    EnableQuotaManagement = 0,
                    DeviceConfigTag = accessToken,
                    LogLimitOperation = 0
                }
            };

            configData.AccessControlSettings = new AccessControlSettings()
            {
                AccessControlBasic = 3,
                AccessControlUserSetting = userSettings
            };

            configData.Services = new Services()
            {
                MSNetwork = new MSNetwork()
                {
                    UseMSNWShare = 1
                }
            };

            ConfigureResponse configureResponse = connectionService.Configure(configData, false);

            // Fails on no response, an empty tag, or a tag other than the token. With no response
            // the ?. operators yield null, so the message ends after the colon.
            if (configureResponse == null || string.IsNullOrEmpty(configureResponse.config_tag) || configureResponse.config_tag != accessToken)
            {
                error = "Niepowodzenie konfiguracji urządzenia: " + configureResponse?.error;
                log.Error(string.Format("Install error {0} reason {1}", configureResponse?.error, configureResponse?.reason));
                return false;
            }

            return true;
        }
    }
}
