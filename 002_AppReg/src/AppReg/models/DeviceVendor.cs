/*
 * Vendor ids with fixed numbers; NULL (-1) is the unset default.
 */
namespace AppReg.models
{
    public enum DeviceVendor
    {
        NULL = -1,
        XEROX = 0,
        EPSON = 1,
        HP = 2,
        CANON_SF = 3,
        BROTHER = 5,
        LEXMARK = 7
    }
}
