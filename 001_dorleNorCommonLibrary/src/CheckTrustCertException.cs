/*
 * Exception type carrying only a message, visible inside this assembly.
 */
using System;
namespace dorleNor.Common.Library
{
    internal class CheckTrustCertException : Exception
    {
        public CheckTrustCertException(string message) : base(message) { }
    }
}
