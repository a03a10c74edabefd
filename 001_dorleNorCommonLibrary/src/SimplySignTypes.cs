using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Dane dostępu do karty w chmurze: numer karty, PIN i (dla PAdES) API Token.
    /// </summary>
    public class SimplySignCredentials
    {
        [JsonProperty("card")]
        public string Card { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Pozycja listy kart w wyniku zadania certyfikatów: numer karty i odcisk (SHA-1) jej certyfikatu.
    /// </summary>
    public class SimplySignListDetails
    {
        [JsonProperty("cardNo")]
        public string CardNo { get; set; }

        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }
    }

    /// <summary>
    /// Odpowiedź OAuth 2.0 z API Token i czasem jego ważności w sekundach.
    /// </summary>
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// Żądanie JSON-RPC 2.0 do usługi podpisu PAdES.
    /// </summary>
    public class JsonRpcRequest
    {
        [JsonProperty("jsonrpc")]
        public string JsonRPC { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params")]
        public SimplySignJsonRpcParams Params { get; set; }
    }

    /// <summary>
    /// Odpowiedź JSON-RPC: wynik (dla podpisu - PDF w Base64) albo opis błędu.
    /// </summary>
    public class JsonRpcResponse
    {
        [JsonProperty("result")]
        public object Result { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }

    /// <summary>
    /// Parametry metody sign: plik (Base64), certyfikat (PEM), dane dostępu i ustawienia podpisu.
    /// </summary>
    public class SimplySignJsonRpcParams
    {
        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("certificate")]
        public string Certificate { get; set; }

        [JsonProperty("credentials")]
        public SimplySignCredentials Credentials { get; set; }

        [JsonProperty("settings")]
        public SimplySignPAdESSettings Settings { get; set; }
    }

    /// <summary>
    /// Ustawienia podpisu PAdES.
    /// </summary>
    public class SimplySignPAdESSettings
    {
        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("profile")]
        public string Profile { get; set; }

        [JsonProperty("algorithm")]
        public string Algorithm { get; set; }

        [JsonProperty("certification")]
        public string Certification { get; set; }

        [JsonProperty("visualization")]
        public SimplySignPAdESVisualizationSettings Visualization { get; set; }
    }

    /// <summary>
    /// Wizualizacja podpisu PAdES: obszar na stronie (x1, y1, x2, y2).
    /// </summary>
    public class SimplySignPAdESVisualizationSettings
    {
        [JsonProperty("area")]
        public int[] Area { get; set; }
    }
}
