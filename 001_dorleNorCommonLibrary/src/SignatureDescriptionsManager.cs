/*
 * Registers XML-DSig signature description classes with CryptoConfig under their algorithm URIs,
 * once per algorithm per process, so SignedXml can resolve the RSA-SHA256 and ECDSA-SHA256
 * signature methods by URI.
 */
using System.Collections.Generic;
using System.Deployment.Internal.CodeSigning;
using System.Security.Cryptography;

namespace dorleNor.Common.Library
{
	public static partial class SignatureDescriptionsManager
	{
		/// <summary>
		/// Holds one flag per supported algorithm; a true entry makes later calls skip
		/// registration. Enum values the switch does not handle are ignored without touching this
		/// map.
		/// </summary>
		private static readonly IDictionary<SignatureAlgorithm, bool> alghoritmsLoaded = new Dictionary<SignatureAlgorithm, bool>() {
			{ SignatureAlgorithm.DSIG_SHA256, false }, { SignatureAlgorithm.ECDSA_SHA256, false } };

		public static void LoadSignatureDescriptor(SignatureAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case SignatureAlgorithm.DSIG_SHA256:
					if (alghoritmsLoaded[SignatureAlgorithm.DSIG_SHA256]) break;
					CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription),
						"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
					alghoritmsLoaded[SignatureAlgorithm.DSIG_SHA256] = true;
					break;
				case SignatureAlgorithm.ECDSA_SHA256:
					if (!alghoritmsLoaded[SignatureAlgorithm.ECDSA_SHA256])
					{
						CryptoConfig.AddAlgorithm(typeof(ECDsaSHA256SignatureDescription),
						"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256");
						alghoritmsLoaded[SignatureAlgorithm.ECDSA_SHA256] = true;
					}
					break;
			}
		}
	}
}
