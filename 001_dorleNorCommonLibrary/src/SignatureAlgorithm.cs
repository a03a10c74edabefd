/*
 * Lists two signature algorithm choices, both paired with SHA-256.
 */
namespace dorleNor.Common.Library
{
    public enum SignatureAlgorithm
    {
        DSIG_SHA256,
        ECDSA_SHA256
    }
}
