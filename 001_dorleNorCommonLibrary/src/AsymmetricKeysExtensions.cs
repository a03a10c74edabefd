using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using System;

namespace dorleNor.Common.Library
{
    internal static class AsymmetricKeysExtensions
    {
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        /// <summary>
        /// Sprawdzanie, czy klucz publiczny tworzy parę ze wskazanym kluczem prywatnym.
        /// </summary>
        /// <remarks>https://crypto.stackexchange.com/questions/92787/do-bouncy-castle-asymmetriccipherkeypair-store-information-about-paired-keys</remarks>
        internal static bool IsAssociatedWithPrivateKey(this AsymmetricKeyParameter publicKeysParameters, AsymmetricKeyParameter privateKeyParameters)
        {
            var publicRsaParameters = publicKeysParameters as RsaKeyParameters;
            if (publicRsaParameters != null)
            {
                var privateRsaParameters = privateKeyParameters as RsaPrivateCrtKeyParameters;
                if (privateRsaParameters != null)
                {
                    logger.WriteInfo($"Modulus klucza publicznego:{Environment.NewLine}{publicRsaParameters.Modulus}");
                    logger.WriteInfo($"Modulus klucza prywatnego:{Environment.NewLine}{privateRsaParameters.Modulus}");
                    logger.WriteInfo($"Exponent klucza publicznego:{Environment.NewLine}{publicRsaParameters.Exponent}");
                    logger.WriteInfo($"Exponent klucza prywatnego:{Environment.NewLine}{privateRsaParameters.PublicExponent}");
                    return publicRsaParameters.Modulus.Equals(privateRsaParameters.Modulus)
                   && publicRsaParameters.Exponent.Equals(privateRsaParameters.PublicExponent);
                }
            }
            var publicEcDsaParameters = publicKeysParameters as ECPublicKeyParameters;
            if (publicEcDsaParameters != null)
            {
                var privateEcParameters = privateKeyParameters as ECPrivateKeyParameters;
                if (privateEcParameters != null)
                {
                    logger.WriteInfo($"Parametr A krzywej klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.Curve.A}");
                    logger.WriteInfo($"Parametr A krzywej klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.Curve.A}");
                    logger.WriteInfo($"Parametr B krzywej klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.Curve.B}");
                    logger.WriteInfo($"Parametr B krzywej klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.Curve.B}");
                    logger.WriteInfo($"Parametr N klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.N}");
                    logger.WriteInfo($"Parametr N klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.N}");
                    logger.WriteInfo($"Parametr G klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.G}");
                    logger.WriteInfo($"Parametr G klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.G}");
                    logger.WriteInfo($"Parametr H klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.H}");
                    logger.WriteInfo($"Parametr H klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.H}");
                    logger.WriteInfo($"Parametr HInv klucza publicznego:{Environment.NewLine}{publicEcDsaParameters.Parameters.HInv}");
                    logger.WriteInfo($"Parametr HInv klucza prywatnego:{Environment.NewLine}{privateEcParameters.Parameters.HInv}");
                    return publicEcDsaParameters.Parameters.Equals(privateEcParameters.Parameters)
                        && publicEcDsaParameters.Q.Normalize().Equals(privateEcParameters.Parameters.G.Normalize().Multiply(privateEcParameters.D));
                }
            }
            return false;
        }
    }
}
