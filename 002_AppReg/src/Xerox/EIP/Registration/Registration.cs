/*
 * XML contracts and a client for the device's EIP registration web service.
 * RegistrationServiceHelper builds on ServiceHelper under the service name "registration". Listing
 * and posting go to the service root, while deletion names an entry by its name together with the
 * checksum that registration or listing returned for it. Connect only lists the registrations and
 * discards the list, so it succeeds exactly when that authenticated GET succeeds.
 */
using System.Xml.Serialization;

namespace Xerox.EIP.Registration
{
    [XmlType(Namespace = "http://www.xerox.com/webservices/office/cuiregistration/1")]
    public class Registration
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string DescriptionUrl { get; set; }

        public string SmallIconUrl { get; set; }

        public string VendorName { get; set; }

        public string Description { get; set; }
    }

    [XmlRoot(Namespace = "http://www.xerox.com/webservices/office/cuiregistration/1")]
    public class PutRegistrationRequest
    {
        /// <summary>
        /// XmlSerializer uses property names as element names, so the lowercase entry, name and
        /// checksum appear in the XML exactly as written.
        /// </summary>
        public Registration entry { get; set; }

        public string BrowserType { get; set; }
    }

    [XmlRoot(Namespace = "http://www.xerox.com/webservices/office/cuiregistration/1")]
    public class PutRegistrationResponse
    {
        public string checksum { get; set; }
    }

    [XmlType(Namespace = "http://www.xerox.com/webservices/office/cuiregistration/1")]
    public class RegistrationInfo
    {
        public string name { get; set; }

        public string checksum { get; set; }
    }

    /// <summary>
    /// Usługa rejestracji aplikacji EIP (webservices/registration).
    /// </summary>
    public class RegistrationServiceHelper : ServiceHelper
    {
        protected override string ServiceName => "registration";

        /// <summary>
        /// Sprawdza połączenie i uprawnienia administratora.
        /// </summary>
        public void Connect()
        {
            ListRegistrations();
        }

        public PutRegistrationResponse PutRegistration(PutRegistrationRequest request)
        {
            return Send<PutRegistrationResponse>("POST", "", request);
        }

        public RegistrationInfo[] ListRegistrations()
        {
            return Send<RegistrationInfo[]>("GET", "", null);
        }

        public void DeleteRegistration(string name, string checksum)
        {
            // Both values are URI-escaped; for example, name "My App" becomes "?name=My%20App".
            // Send<string> does not parse the response body, so nothing is returned.
            Send<string>("DELETE", $"?name={System.Uri.EscapeDataString(name)}&checksum={System.Uri.EscapeDataString(checksum)}", null);
        }
    }
}
