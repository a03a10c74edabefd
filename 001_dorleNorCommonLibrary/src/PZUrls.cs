/*
 * Builds two service addresses for each environment flag. Url keeps the last path segment of a
 * built-in address and, when AdresUslugPZ is set, puts that configured base in front of it instead
 * of the built-in host.
 */
using System.Collections.Generic;

namespace dorleNor.Common.Library
{
    internal static class PZUrls
    {
        /// <summary>
        /// Z ustawieniem AdresUslugPZ w pliku konfiguracji usługi (tpSigning, tpMultisign) są pod tym adresem.
        /// </summary>
        private static string Url(string address)
        {
            // LastIndexOf('/') keeps the leading slash, and TrimEnd removes trailing slashes from
            // the base, so exactly one slash joins them. For example, a base ending in "/svc/" and
            // the Signing address give "/svc/tpSigning".
            return Utils.HasValue(Config.Instance.AdresUslugPZ, true)
                ? Config.Instance.AdresUslugPZ.TrimEnd('/') + address.Substring(address.LastIndexOf('/'))
                : address;
        }

        /// <summary>
        /// The dictionary is built in a static initializer, so AdresUslugPZ is read once, when the
        /// type is first used; later changes to the setting do not reach these URLs. Key false
        /// selects the int host, true the production host.
        /// </summary>
        public static Dictionary<bool, Dictionary<PZUrlTypes, string>> PZUrlDict = new Dictionary<bool, Dictionary<PZUrlTypes, string>>()
        {
            {
                false,
                new Dictionary<PZUrlTypes, string>()
                {
                    { PZUrlTypes.Signing, Url("https://int.pz.gov.pl/pz-services/tpSigning") },
                    { PZUrlTypes.MultiSign, Url("https://int.pz.gov.pl/pz-services/tpMultisign") }
                }
            },
            {
                true,
                new Dictionary<PZUrlTypes, string>()
                {
                    { PZUrlTypes.Signing, Url("https://pz.gov.pl/pz-services/tpSigning")},
                    { PZUrlTypes.MultiSign, Url("https://pz.gov.pl/pz-services/tpMultisign") }
                }
            }
        };
    }
}
