/*
 * Holds token claims; Newtonsoft matches unattributed properties by name, while JsonProperty pins
 * the snake_case keys user_role, user_id and sub_role.
 */
using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    public class ZMToken
    {
        public string Aud { get; set; }

        public string Sub { get; set; }

        [JsonProperty("user_role")]
        public string UserRole { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        public string Purpose { get; set; }

        public string Iss { get; set; }

        /// <summary>
        /// Nullable, so a missing exp stays null, unlike Iat, which becomes 0.
        /// </summary>
        public int? Exp { get; set; }

        public int Iat { get; set; }

        [JsonProperty("sub_role")]
        public string[] SubRole { get; set; }

        public string Jti { get; set; }
    }
}
