/*
 * Message-only exception that TLSSysLog throws for connection, handshake, send and read failures.
 */
#region Using Directives

using System;

# endregion

namespace dorleNor.Common.Library
{
    public class TLSSysLogException : Exception
    {
        public TLSSysLogException(string message) : base(message) { }
    }
}
