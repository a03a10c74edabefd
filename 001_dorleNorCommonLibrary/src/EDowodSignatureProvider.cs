/*
 * Specializes PKCSSignatureProvider so that the data prepared for signing is just the finished
 * hash value of the given hash algorithm.
 */
#region Using Directives

using System.Security.Cryptography;

#endregion

namespace dorleNor.Common.Library
{
    public class EDowodSignatureProvider : PKCSSignatureProvider
    {
        public EDowodSignatureProvider(string tokenPin, PKCSTokenService service) : base(tokenPin, service) { }

        public override byte[] PrepareInputData(HashAlgorithm hashData)
        {
            return hashData.Hash;
        }
    }
}
