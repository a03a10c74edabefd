/*
 * Result codes of the scanner web API, backed by a byte so each value fits 0–255. Success is 0,
 * and the numbering jumps from 15 to 99 and 100.
 */
namespace VendorHandler.Canon.ScanFront
{
    public enum ErrorCode : byte
    {
        Success = 0,
        ErrorIllegalAccess = 1,
        ErrorInvalidConnectionId = 2,
        ErrorScanning = 3,
        ErrorNotScanning = 4,
        ErrorIncorrectParam = 5,
        ErrorInvalidParamName = 6,
        ErrorInvalidParamValue = 7,
        ErrorInvalidApi = 8,
        ErrorNoDevice = 9,
        ErrorCommuniationFault = 10,
        ErrorNotEnoughtMemory = 11,
        ErrorFileExists = 12,
        ErrorAccessDenied = 13,
        ErrorPathNotFound = 14,
        ErrorDirNotEmpty = 15,
        Error = 99,
        Unsuccessful = 100
    }
}
