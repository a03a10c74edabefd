/*
 * Carries the birth date and gender character that Utils.ParsePESEL returns.
 */
using System;

namespace dorleNor.Common.Library
{
    public class PESELData
    {
        public DateTime DateOfBirth { get; set; }

        public char Gender { get; set; }
    }
}
