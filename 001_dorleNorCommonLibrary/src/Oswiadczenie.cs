/*
 * Holds a text with its local creation time and a new hyphenated GUID token; the parameterless
 * constructor leaves all three unset.
 */
using System;

namespace dorleNor.Common.Library
{
    public class Oswiadczenie
    {
        public Oswiadczenie(string tresc)
        {
            Tresc = tresc;
            Data = DateTime.Now;
            Token = Guid.NewGuid().ToString("D");
        }

        public Oswiadczenie() { }

        public string Tresc { get; set; }

        public DateTime Data { get; set; }

        public string Token { get; set; }
    }
}
