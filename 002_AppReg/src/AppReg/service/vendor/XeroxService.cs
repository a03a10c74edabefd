/*
 * Manages the app's registration entry on a device through the registration service. RegisterApp
 * first calls RemoveApp so that an existing entry with the same name is dropped. It then builds
 * the entry from InstallData, picks a browser type from the device's reported list and puts the
 * entry. RemoveApp lists the entries, finds the one with the matching name and deletes it with its
 * checksum. Errors are logged and their message is kept for GetErrorMessage.
 */
using AppReg.models;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using Xerox.EIP.DeviceConfiguration;
using Xerox.EIP.Registration;

namespace AppReg.service.vendor
{
    public class XeroxService : IVendorService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(XeroxService));
        private string error = "";

        public string GetErrorMessage()
        {
            return error;
        }

        public bool RegisterApp(Device device, InstallData data)
        {
            // The result is ignored. When no entry exists, this leaves the not-found message in
            // error even if registration then succeeds.
            RemoveApp(device, data);

            Xerox.EIP.Registration.Registration entry = new Xerox.EIP.Registration.Registration();
            // Must match the name RemoveApp searches for, or old entries are not removed.
            entry.Name = "elvelix_scan_" + data.Uuid;
            string url = data.BaseUrl + "/" + data.VendorUrl + "/" + data.ModuleUrl;
            entry.Url = url + "?uuid=" + data.Uuid;
            entry.DescriptionUrl = url + "/default/description?uuid=" + data.Uuid;
            entry.SmallIconUrl = url + "/default/logo?uuid=" + data.Uuid;
            entry.VendorName = "Elvelix Sp. z o.o.";
            entry.Description = "elvelix_scan_app";
            
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                RegistrationServiceHelper helper = CreateRegClient(data);
                PutRegistrationRequest request = new PutRegistrationRequest();
                request.entry = entry;
                // Takes the last reported browser, or the fallback when the list is empty: [a, b]
                // gives b, and [] gives secondGenEIPBrowser.
                request.BrowserType = GetSupportedBrowsers(device, data).DefaultIfEmpty("secondGenEIPBrowser").LastOrDefault();
                helper.Connect();

                // A null reply counts as failure.
                if (helper.PutRegistration(request) != null)
                {
                    return true;
                }
                else
                {
                    error = "Błąd rejestracji aplikacji";
                }
            }
            catch(Exception e)
            {
                log.Error(e);
                error = e.Message;
            }

            return false;
        }

        public bool RemoveApp(Device device, InstallData data)
        {
            string name = "elvelix_scan_" + data.Uuid;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                RegistrationServiceHelper helper = CreateRegClient(data);
                helper.Connect();

                // Only the first entry with the name is deleted.
                var app = helper.ListRegistrations()
                    .Where(x => x.name == name)
                    .FirstOrDefault();

                if (app != null)
                {
                    helper.DeleteRegistration(name, app.checksum);
                    return true;
                }
                else
                {
                    error = "Na urządzeniu nie istnieje wskazana aplikacji";
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Connects to data.DeviceAddress, not to the Device argument's address.
        /// </summary>
        private RegistrationServiceHelper CreateRegClient(InstallData data)
        {
            return new RegistrationServiceHelper()
            {
                User = data.Login,
                Password = data.Password,
                Device = data.DeviceAddress
            };
        }

        /// <summary>
        /// Parses the device information XML for its supported EIP browsers. A missing response, or
        /// any failure while parsing or reading it, gives an empty list. Errors from the service
        /// calls themselves reach the caller's catch.
        /// </summary>
        private IEnumerable<string> GetSupportedBrowsers(Device device, InstallData data)
        {
            DeviceConfigurationServiceHelper helper = new DeviceConfigurationServiceHelper()
            {
                User = data.Login,
                Password = data.Password,
                Device = data.DeviceAddress
            };

            helper.SetupService();
            DeviceInformationResponse response = helper.GetDeviceInformation();

            if (response != null && response.Information != null)
            {
                try
                {
                    DeviceInformation info = null;
                    using (StringReader stream = new StringReader(response.Information))
                    {
                        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DeviceInformation));
                        info = (DeviceInformation)serializer.Deserialize(stream);
                    }

                    return info.EIP.EIPBrowsers.EIPBrowsersSupported;
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }

            return new List<string>();

        }
    }
}
