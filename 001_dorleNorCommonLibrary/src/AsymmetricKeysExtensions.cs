/*
 * Checks whether a public key and a private key belong to the same pair, for RSA and
 * elliptic-curve keys, and writes the compared values to the shared logger first. For RSA, the
 * modulus and public exponent must match. For EC, the domain parameters must match and the public
 * point must equal the generator multiplied by the private scalar. Any other pairing of key types
 * yields false.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;

namespace dorleNor.Common.Library
{
  internal static class AsymmetricKeysExtensions
  {
    /// <summary>
    /// One logger per type, built from the global configuration and shared by every call.
    /// </summary>
    private static readonly Logger logger = Logger.GetInstance(Config.Instance);
    internal static bool IsAssociatedWithPrivateKey(this AsymmetricKeyParameter publicKeysParameters,
      AsymmetricKeyParameter privateKeyParameters)
    {
      // RSA
      if (publicKeysParameters is RsaKeyParameters)
      {
        // Only CRT-form private keys are accepted, because the public exponent is read from them;
        // any other RSA private key object falls through to false.
        if (privateKeyParameters is RsaPrivateCrtKeyParameters)
        {
          logger.WriteInfo(string.Format("Modulus klucza publicznego:{0}{1}", Environment.NewLine,
            ((RsaKeyParameters)publicKeysParameters).Modulus));
          logger.WriteInfo(string.Format("Modulus klucza prywatnego:{0}{1}", Environment.NewLine,
            ((RsaKeyParameters)privateKeyParameters).Modulus));
          logger.WriteInfo(string.Format("Exponent klucza publicznego:{0}{1}", Environment.NewLine,
            ((RsaKeyParameters)publicKeysParameters).Exponent));
          // The private key's Exponent holds the private exponent, so PublicExponent is the value
          // that must match the public key's Exponent.
          logger.WriteInfo(string.Format("Exponent klucza prywatnego:{0}{1}", Environment.NewLine,
            ((RsaPrivateCrtKeyParameters)privateKeyParameters).PublicExponent));

          // Both values must be equal; a key with the same modulus but a different public exponent
          // is not treated as its pair.
          return ((RsaKeyParameters)publicKeysParameters).Modulus.Equals(((RsaPrivateCrtKeyParameters)privateKeyParameters).Modulus)
              && ((RsaKeyParameters)publicKeysParameters).Exponent.Equals(((RsaPrivateCrtKeyParameters)privateKeyParameters).PublicExponent);
        }
      }
      // Format EC
      else if (publicKeysParameters is ECPublicKeyParameters)
      {
        // An EC public key paired with a non-EC private key falls through to false.
        if (privateKeyParameters is ECPrivateKeyParameters)
        {
          logger.WriteInfo(string.Format("Parametr A krzywej klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.Curve.A));
          logger.WriteInfo(string.Format("Parametr A krzywej klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.Curve.A));
          logger.WriteInfo(string.Format("Parametr B krzywej klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.Curve.B));
          logger.WriteInfo(string.Format("Parametr B krzywej klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.Curve.B));
          logger.WriteInfo(string.Format("Parametr N klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.N));
          logger.WriteInfo(string.Format("Parametr N klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.N));
          logger.WriteInfo(string.Format("Parametr G klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.G));
          logger.WriteInfo(string.Format("Parametr G klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.G));
          logger.WriteInfo(string.Format("Parametr H klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.H));
          logger.WriteInfo(string.Format("Parametr H klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.H));
          logger.WriteInfo(string.Format("Parametr HInv klucza publicznego:{0}{1}", Environment.NewLine,
            ((ECPublicKeyParameters)publicKeysParameters).Parameters.HInv));
          logger.WriteInfo(string.Format("Parametr HInv klucza prywatnego:{0}{1}", Environment.NewLine,
            ((ECPrivateKeyParameters)privateKeyParameters).Parameters.HInv));

          // An EC public point is D·G, so with D = 3 the public point must equal G+G+G on the same
          // curve; matching domain parameters alone is not enough.
          return ((ECPublicKeyParameters)publicKeysParameters).Parameters.Equals(((ECPrivateKeyParameters)privateKeyParameters).Parameters)
              && ((ECPublicKeyParameters)publicKeysParameters).Q.Normalize().Equals(((ECPrivateKeyParameters)privateKeyParameters).Parameters.G.Normalize().Multiply(((ECPrivateKeyParameters)privateKeyParameters).D));
        }
      }
      // Reached for mixed families, such as an RSA public key with an EC private key, and for any
      // other key type.
      return false;
    }
  }
}
