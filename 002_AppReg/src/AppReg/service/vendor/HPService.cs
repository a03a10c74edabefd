/*
 * Adds or removes the app's top-level button on a device through OXPd. Both paths discover the
 * device's services on port 443, then build proxies from that tree with the device password.
 * RegisterApp may import a certificate, then registers a button whose id is the Uuid and whose URL
 * comes from CreateUrl. RemoveApp unregisters the button by that Uuid and may remove the
 * certificate. Any exception is logged, its message is kept for GetErrorMessage, and false is
 * returned.
 */
using AppReg.lib.HP;
using AppReg.models;
using log4net;
using Newtonsoft.Json;
using OXPd.Common;
using OXPd.Domain.ServiceDiscovery;
using OXPd.Helpers;
using OXPd.Service.UIConfiguration;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using VendorHandler.HP.Util;

namespace AppReg.service.vendor
{
    public class HPService : IVendorService
    {
        private ILog log = LogManager.GetLogger(typeof(HPService));

        /// <summary>
        /// Never cleared, so it only means something after a false return.
        /// </summary>
        private string errorMessage = string.Empty;

        public string GetErrorMessage()
        {
            return errorMessage;
        }

        public bool RegisterApp(Device device, InstallData data)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            // Routes requests for the device's HTTPS prefix through the custom creator. The bool
            // result is ignored, so if the prefix is already registered the first creator stays.
            WebRequest.RegisterPrefix("https://" + device.Address, new xreglib.utils.WebRequestCreator());

            try
            {
                log.Info("Discovering features");
                OXPdDiscoveryTree tree = DiscoveryTreeTranslator.GetOXPdDiscoveryTree(device.Address, 443, true);
                log.Info(JsonConvert.SerializeObject(tree));
                IUIConfigurationProxy proxy = new UIConfigurationProxyFactory().CreateProxy(tree, device.Address, data.Password);
                // A certificate import that throws also skips the button registration, since both
                // share one try.
                if (!string.IsNullOrEmpty(data.Certificate))
                {
                    log.Info("Importing certificate");
                    ICertificateManagementProxy certProxy = new CertificateManagementProxyFactory().CreateProxy(tree, device.Address, data.Password);

                    // The certificate text is passed as its UTF-8 bytes, not decoded from Base64.
                    byte[] cert = Encoding.UTF8.GetBytes(data.Certificate);
                    certProxy.ImportCertificate(cert);
                }
                log.Info("Registering button");
                proxy.RegisterTopLevelButton(GetTopLevelButtonRecord(proxy.GetUIProfile(),data));
            }
            catch (Exception ex)
            {
                log.Error(ex);
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        public bool RemoveApp(Device device, InstallData data)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            WebRequest.RegisterPrefix("https://" + device.Address, new xreglib.utils.WebRequestCreator());

            try
            {
                log.Info("Discovering features");
                OXPdDiscoveryTree tree = DiscoveryTreeTranslator.GetOXPdDiscoveryTree(device.Address, 443, true);
                log.Info(JsonConvert.SerializeObject(tree));
                log.Info("Unregistering button");
                // The button is removed first, so if this throws the certificate step is skipped
                // and the certificate stays on the device.
                new UIConfigurationProxyFactory().CreateProxy(tree, device.Address, data.Password).UnregisterTopLevelButton(data.Uuid);
                if (!string.IsNullOrEmpty(data.Certificate))
                {
                    log.Info("Removing certificate");
                    ICertificateManagementProxy certProxy = new CertificateManagementProxyFactory().CreateProxy(tree, device.Address, data.Password);

                    byte[] cert = Encoding.UTF8.GetBytes(data.Certificate);
                    certProxy.RemoveCertificate(cert);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        private string CreateUrl(InstallData data)
        {
            string baseUrl;
            if (!string.IsNullOrEmpty(data.Certificate))
            {
                baseUrl = "https://" + data.ServerAddress + ":" + data.ServerSecurePort;
            }
            else
            {
                baseUrl = "http://" + data.ServerAddress + ":" + data.ServerPort;
            }
            return baseUrl + "/" + data.VendorUrl + "/" + data.ModuleUrl + "/default/index?uuid=" + data.Uuid;
        }

        private TopLevelButtonRecord GetTopLevelButtonRecord(UIProfile profile, InstallData data)
        {
            TopLevelButtonRecord rec = new TopLevelButtonRecord();

            rec.title = new LocalizedString[] { new LocalizedString { code = "en-US", value = data.AppName } };
            // The description shares the title array, so both show AppName.
            rec.description = rec.title;
            rec.browserTarget = new BrowserTarget();
            rec.browserTarget.initialPostQueryFormatString = "UserName=$AUTHUSER_USERNAME$";
            rec.browserTarget.webApplication = new WebResource();
            rec.browserTarget.webApplication.binding = Binding.GET;
            rec.browserTarget.webApplication.uri = CreateUrl(data);
            // RemoveApp unregisters by this same Uuid, so the two must match.
            rec.id = data.Uuid;
            rec.requestedPosition = 1;

            string iconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logo.png");
            // The icon is logo.png beside the running assembly, sized to the profile's button icon
            // dimensions cast to int.
            rec.icon = ImageUtil.ResizeImage(iconPath, (int)profile.buttonIconWidth, (int)profile.buttonIconHeight);

            return rec;
        }
    }
}
