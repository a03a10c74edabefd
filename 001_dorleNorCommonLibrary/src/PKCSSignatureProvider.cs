using System.Linq;
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Podpis skrótu kluczem prywatnym z tokena PKCS#11 (przez PKCSProxy); PrepareInputData przygotowuje dane
    /// w postaci, jakiej oczekuje mechanizm podpisu tokena.
    /// </summary>
    public abstract class PKCSSignatureProvider : IPKCSSignatureProvider
    {
        private readonly string tokenPin;
        private readonly PKCSTokenService service;

        protected PKCSSignatureProvider(string tokenPin, PKCSTokenService service)
        {
            this.tokenPin = tokenPin;
            this.service = service;
        }

        public abstract byte[] PrepareInputData(HashAlgorithm hashData);

        public byte[] Sign(HashAlgorithm hashData, PKCSCertInfo certInfo, ref string errorDesc)
        {
            return PKCSProxy.SignData(PrepareInputData(hashData), tokenPin, service, certInfo, ref errorDesc);
        }
    }

    /// <summary>
    /// Karta z kluczem RSA (CKM_RSA_PKCS): podpisywany jest skrót opakowany w DigestInfo (PKCS#1 v1.5).
    /// </summary>
    public class SmartCardSignatureProvider : PKCSSignatureProvider
    {
        private static readonly byte[] SHA1_PREFIX = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
        private static readonly byte[] SHA256_PREFIX = { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };

        public SmartCardSignatureProvider(string tokenPin, PKCSTokenService service) : base(tokenPin, service)
        {
        }

        public override byte[] PrepareInputData(HashAlgorithm hashData)
        {
            return (hashData is SHA1 ? SHA1_PREFIX : SHA256_PREFIX).Concat(hashData.Hash).ToArray();
        }
    }
}
