namespace dorleNor.Common.Library.ELDATIA
{
    /// <summary>
    /// Tryby do wyboru plików konfiguracyjnych
    /// </summary>
    public enum EnvConfigModes
    {
        /// <summary>
        /// The Log variants use the same environments as Prod and Test, with logging switched on.
        /// </summary>
        Prod,
        ProdLog,
        Test,
        TestLog
    }

    /// <summary>
    /// Typ zawartości dla jakiej usługi należy pobrać adres
    /// </summary>
    public enum UrlTypes
    {
        /// <summary>
        /// Selects which service's address to fetch: single-pack or mixed-bulk.
        /// </summary>
        SinglePack,
        MixedBulk
    }
}
