using System.Net;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Odpowiedź serwera HTTP zwracana przez ZMClient; Error opisuje błąd, gdy żądanie się nie powiodło.
    /// </summary>
    public class ServerResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public string ContentType { get; set; }

        public byte[] Content { get; set; }

        public string Error { get; set; }
    }
}
