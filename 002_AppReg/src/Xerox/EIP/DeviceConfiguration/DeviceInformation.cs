using System.Collections.Generic;
using System.Xml.Serialization;

namespace Xerox.EIP.DeviceConfiguration
{
    [XmlRoot(Namespace = "http://schemas.xerox.com/office/cui/deviceinformation/1")]
    public class DeviceInformation
    {
        public DeviceInformationEIP EIP { get; set; }
    }

    public class DeviceInformationEIP
    {
        public DeviceInformationEIPBrowsers EIPBrowsers { get; set; }
    }

    public class DeviceInformationEIPBrowsers
    {
        [XmlElement("EIPBrowsersSupported")]
        public List<string> EIPBrowsersSupported { get; set; }
    }

    /// <summary>
    /// Information to dokument DeviceInformation zapisany jako tekst XML.
    /// </summary>
    [XmlRoot(Namespace = "http://www.xerox.com/webservices/office/deviceconfiguration/1")]
    public class DeviceInformationResponse
    {
        public string Information { get; set; }
    }

    /// <summary>
    /// Usługa konfiguracji urządzenia (webservices/deviceconfiguration).
    /// </summary>
    public class DeviceConfigurationServiceHelper : ServiceHelper
    {
        protected override string ServiceName => "deviceconfiguration";

        /// <summary>
        /// Usługa nie wymaga przygotowania poza ustawieniem adresu i danych logowania.
        /// </summary>
        public void SetupService()
        {
        }

        public DeviceInformationResponse GetDeviceInformation()
        {
            return Send<DeviceInformationResponse>("GET", "/information", null);
        }
    }
}
