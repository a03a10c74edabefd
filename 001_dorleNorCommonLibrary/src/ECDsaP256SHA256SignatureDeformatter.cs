/*
 * Verifies ECDsa signatures over an already computed SHA-256 hash for the .NET
 * signature-description machinery. The key comes from the constructor or from SetKey.
 * SetHashAlgorithm accepts only the name sha256, in any letter case. VerifySignature hands the
 * hash and signature straight to the held key's VerifyHash.
 */
using System;
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Pozwala weryfikować podpisy ECDsa.
    /// </summary>
    public class ECDsaP256SHA256SignatureDeformatter : AsymmetricSignatureDeformatter
    {
        ECDsa _ecdsa;

        public ECDsaP256SHA256SignatureDeformatter(ECDsa ecdsa)
        {
            _ecdsa = ecdsa;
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
            // The as-cast gives null for any key that is not ECDsa, and that null is what raises
            // the exception.
            _ecdsa = key as ECDsa;
            if (_ecdsa == null)
            {
                throw new ArgumentException("key");
            }
        }

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            return _ecdsa.VerifyHash(rgbHash, rgbSignature);
        }
    }
}
