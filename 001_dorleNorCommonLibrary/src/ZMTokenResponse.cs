/*
 * Carries an access token string and a ZMError; either may be null.
 */
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    public class ZMTokenResponse
    {
        public ZMError Error { get; set; }

        public string AccessToken { get; set; }
    }
}
