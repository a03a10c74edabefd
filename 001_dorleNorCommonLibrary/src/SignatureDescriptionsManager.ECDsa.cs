/*
 * Registers ECDsaSHA256SignatureDescription with CryptoConfig under the ECDSA-SHA256 signature
 * URI, so lookups by that URI resolve to it.
 */
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
    public static partial class SignatureDescriptionsManager
    {
        private static bool alghoritmLoaded = false;

        public static void LoadSignatureDescriptors()
        {
            // Once the flag is set, later calls skip registration.
            if (!alghoritmLoaded)
            {
                CryptoConfig.AddAlgorithm(
                    typeof(ECDsaSHA256SignatureDescription),
                    "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256");

                alghoritmLoaded = true;
            }
        }
    }
}
