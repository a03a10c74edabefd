/*
 * Lets response types expose their ErrorCode result through one property.
 */
namespace VendorHandler.Canon.ScanFront.WebAPI.Response
{
    internal interface ICanonResponse
    {
        ErrorCode Result { get; set; }
    }
}
