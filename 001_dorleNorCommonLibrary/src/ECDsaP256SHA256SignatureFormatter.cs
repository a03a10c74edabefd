/*
 * Signs an already computed SHA-256 hash with ECDsa, matching the verifier. The key is set by the
 * constructor or by SetKey, and only the hash name sha256 is accepted. CreateSignature throws
 * InvalidOperationException on a null hash before it calls SignHash.
 */
using System;
using System.Security.Cryptography;

namespace dorleNor.Common.Library {
    public class ECDsaP256SHA256SignatureFormatter : AsymmetricSignatureFormatter
    {
        private ECDsa _ecdsa;

        public ECDsaP256SHA256SignatureFormatter(ECDsa ecdsa)
        {
            _ecdsa = ecdsa;
        }

        public override byte[] CreateSignature(byte[] rgbHash)
        {
            if(rgbHash == null)
            {
                throw new InvalidOperationException();
            }

            return _ecdsa.SignHash(rgbHash);
        }

        public override void SetHashAlgorithm(string strName)
        {
            if (!strName.Equals("sha256", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("strName");
            }
        }

        public override void SetKey(AsymmetricAlgorithm key)
        {
            // A null key or a key of another algorithm both cast to null here and are rejected.
            _ecdsa = key as ECDsa;
            if (_ecdsa == null)
            {
                throw new ArgumentException("key");
            }
        }
    }
}
