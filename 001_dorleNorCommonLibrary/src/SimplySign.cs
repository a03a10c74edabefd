namespace dorleNor.Common.Library
{
    /// <summary>
    ///  Adres konkretnej funkcji używany do wysyłania zapytań 
    /// </summary>
    public enum SimplySignAddressTypes
    {
        /// <summary>
        /// Each value selects the endpoint address used for one kind of request.
        /// </summary>
        AccessToken,
        XadesFormat,
        XadesSignatureValue,
        XadesSignature,
        SCSCreateTask,
        PadesSignature
    }

    /// <summary>
    /// Wybór środowiska
    /// </summary>
    public enum SimplySignEnvTypes
    {
        Test,
        Prod
    }
}
