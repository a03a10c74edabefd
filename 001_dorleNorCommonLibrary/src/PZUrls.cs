using System.Collections.Generic;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Service URLs keyed by a flag: false selects the int.pz.gov.pl hosts and true the production
    /// pz.gov.pl hosts.
    /// </summary>
    internal static class PZUrls
    {
        public static Dictionary<bool, Dictionary<PZUrlTypes, string>> PZUrlDict = new Dictionary<bool, Dictionary<PZUrlTypes, string>>()
        {
            {
                false,
                new Dictionary<PZUrlTypes, string>()
                {
                    { PZUrlTypes.Signing, "https://int.pz.gov.pl/pz-services/tpSigning" },
                    { PZUrlTypes.MultiSign, "https://int.pz.gov.pl/pz-services/tpMultisign" }
                }
            },
            {
                true,
                new Dictionary<PZUrlTypes, string>()
                {
                    { PZUrlTypes.Signing, "https://pz.gov.pl/pz-services/tpSigning"},
                    { PZUrlTypes.MultiSign, "https://pz.gov.pl/pz-services/tpMultisign" }
                }
            }
        };
    }
}
