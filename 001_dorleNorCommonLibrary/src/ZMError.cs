/*
 * Three settable strings describing an error, matched by Newtonsoft through their property names.
 */
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    public class ZMError
    {
        public string Severity { get; set; }

        public string Diagnostics { get; set; }

        public string Location { get; set; }
    }
}
