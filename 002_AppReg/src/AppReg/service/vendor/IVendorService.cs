/*
 * Common contract for vendor services; after either method returns false, GetErrorMessage gives
 * the reason.
 */
using AppReg.models;

namespace AppReg.service.vendor
{
    public interface IVendorService
    {
        bool RegisterApp(Device device, InstallData data);
        bool RemoveApp(Device device, InstallData data);
        string GetErrorMessage();
    }
}
