/*
 * Builds a proxy for a device's certificate-management service from an OXPd discovery tree and
 * sends certificate import and removal requests to it. The factory looks up the service path under
 * the "CertificateManagement" key of the tree, and each proxy call posts the certificate bytes
 * with the device password through Http.Send.
 */
using OXPd.Domain.ServiceDiscovery;
using OXPd.Helpers;

namespace AppReg.lib.HP
{
    /// <summary>
    /// Zarządzanie certyfikatami CA urządzenia HP (usługa CertificateManagement z drzewa OXPd).
    /// </summary>
    public interface ICertificateManagementProxy
    {
        void ImportCertificate(byte[] certificate);

        void RemoveCertificate(byte[] certificate);
    }

    public class CertificateManagementProxyFactory
    {
        public ICertificateManagementProxy CreateProxy(OXPdDiscoveryTree tree, string address, string password)
        {
            return new CertificateManagementProxy(tree.BaseUri + tree.Services["CertificateManagement"], password);
        }

        private class CertificateManagementProxy : ICertificateManagementProxy
        {
            private readonly string uri;
            private readonly string password;

            public CertificateManagementProxy(string uri, string password)
            {
                this.uri = uri;
                this.password = password;
            }

            public void ImportCertificate(byte[] certificate) => Http.Send("POST", uri, password, new { certificate });

            /// <summary>
            /// Removal sends the same body as import, to the service path with "/remove" appended.
            /// </summary>
            public void RemoveCertificate(byte[] certificate) => Http.Send("POST", uri + "/remove", password, new { certificate });
        }
    }
}
