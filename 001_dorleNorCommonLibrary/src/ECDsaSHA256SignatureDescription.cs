/*
 * Registers ECDsa with SHA-256 as a SignatureDescription. CreateDigest supplies a new SHA-256
 * hasher, and the two factory methods wrap an ECDsa key in the matching formatter or deformatter.
 * Any other key type makes them throw InvalidOperationException. KeyAlgorithm names the ECDsa type
 * by its assembly-qualified name.
 */
using System;
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
    public class ECDsaSHA256SignatureDescription : SignatureDescription
    {
        public ECDsaSHA256SignatureDescription()
        {
            KeyAlgorithm = typeof(ECDsa).AssemblyQualifiedName;
        }

        public override HashAlgorithm CreateDigest() { return SHA256.Create(); }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            // Verify key type
            var algorithm = key as ECDsa;
            // A null key also fails this test, because is returns false for null.
            if (!(key is ECDsa))
            {
                throw new InvalidOperationException();
            }

            return new ECDsaP256SHA256SignatureFormatter(algorithm);
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            // Verify key type
            var algorithm = key as ECDsa;
            if (!(key is ECDsa))
            {
                throw new InvalidOperationException();
            }

            return new ECDsaP256SHA256SignatureDeformatter(algorithm);
        }
    }
}
