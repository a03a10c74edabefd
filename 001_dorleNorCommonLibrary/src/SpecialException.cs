/*
 * Exception whose message ZUSService copies into errorDesc as it is, instead of full exception
 * text.
 */
using System;

namespace dorleNor.Common.Library
{
    public class SpecialException : Exception
    {
        private SpecialException() { }

        public SpecialException(string message)
            : base(message)
        { }
    }
}
