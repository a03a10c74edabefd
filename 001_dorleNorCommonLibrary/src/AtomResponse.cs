using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Status response from asynchronous polling; State takes one of the STATE_ constants.
    /// </summary>
    public class AtomResponse
    {
        public const string STATE_DONE = "done";
        public const string STATE_PENDING = "pending";
        public const string STATE_FAILED = "failed";
        /// <summary>
        /// Request processing status
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }
        /// <summary>
        /// Response object
        /// </summary>
        [JsonProperty("atom:link")]
        public string Link { get; set; }
        /// <summary>
        /// Error information.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
        /// <summary>
        /// Information about when you may send another status request in milliseconds.
        /// </summary>
        [JsonProperty("ping-after")]
        public int PingAfter { get; set; }
        /// <summary>
        /// Detail about error information.
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }
}
