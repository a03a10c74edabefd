using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Certyfikat odczytany z tokena PKCS#11: CKA_ID obiektu i jego wartość (DER).
    /// </summary>
    public class PKCSCertInfo
    {
        public PKCSCertInfo(byte[] ckaId, byte[] ckaValue)
        {
            CkaId = ckaId;
            CkaValue = ckaValue;
            Certificate = new X509Certificate2(ckaValue);
        }

        public byte[] CkaId { get; private set; }

        public byte[] CkaValue { get; private set; }

        public X509Certificate2 Certificate { get; private set; }
    }
}
