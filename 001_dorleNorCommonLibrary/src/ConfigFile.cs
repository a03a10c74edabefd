using Newtonsoft.Json;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Root of the SimplySign JSON configuration file, holding the XAdES settings and the login
    /// credentials.
    /// </summary>
    public class SimplySignConfigFile
    {
        [JsonProperty("settings")]
        public SimplySignXAdESSettings Settings { get; set; }

        [JsonProperty("credentials")]
        public SimplySignCredentials Credentials { get; set; }
    }

    /// <summary>
    /// Ustawienia API do SimplySign
    /// </summary>
    public class SimplySignXAdESSettings
    {
        /// <summary>
        /// Szablon podpisu XAdES
        /// </summary>
        [JsonProperty("template")]
        public string Template { get; set; }

        /// <summary>
        /// Profil certyfikatu
        /// </summary>
        [JsonProperty("profile")]
        public string Profile { get; set; }

        /// <summary>
        /// Typ transformacji dokumentu
        /// </summary>
        [JsonProperty("transformType")]
        public string TransformType { get; set; }

        /// <summary>
        /// Metoda podpisu
        /// </summary>
        [JsonProperty("signatureMethod")]
        public string SignatureMethod { get; set; }

        /// <summary>
        /// Metoda funkcji skrótu
        /// </summary>
        [JsonProperty("digestMethod")]
        public string DigestMethod { get; set; }

        /// <summary>
        /// Metoda kanonizacji
        /// </summary>
        [JsonProperty("canonicalizationMethod")]
        public string CanonicalizationMethod { get; set; }

        /// <summary>
        /// Transformacja podpisu otoczonego (enveloped)
        /// </summary>
        [JsonProperty("envelopedTransform")]
        public string EnvelopedTransform { get; set; }
    }
}
