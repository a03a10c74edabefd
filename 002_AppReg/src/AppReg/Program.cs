/*
 * Reads an InstallData JSON file named by the first argument, picks the vendor service that
 * matches the device's vendor, and either registers or removes the application depending on
 * Install. The outcome is printed to standard output as a serialized InstallResult and is also
 * given as the exit code: 0 for success and 1 for failure, including an unsupported vendor.
 */
using System;
using System.IO;
using AppReg.models;
using AppReg.service.vendor;
using Newtonsoft.Json;

namespace AppReg
{
    /// <summary>
    /// Rejestruje (Install = true) lub usuwa aplikację na urządzeniu opisanym w pliku InstallData (JSON).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Precondition: args[0] must name a readable JSON file; with no argument this line
            // throws before anything is printed.
            InstallData data = JsonConvert.DeserializeObject<InstallData>(File.ReadAllText(args[0]));
            Device device = new Device(data.DeviceAddress, data.Vendor);
            InstallResult result;
            IVendorService service = null;

            // A vendor without a case leaves service null, which is reported as a failed result
            // below rather than thrown.
            switch (device.Vendor)
            {
                case DeviceVendor.XEROX:
                    service = new XeroxService();
                    break;
                case DeviceVendor.HP:
                    service = new HPService();
                    break;
                case DeviceVendor.EPSON:
                    service = new EpsonService();
                    break;
                case DeviceVendor.BROTHER:
                    service = new BrotherService();
                    break;
                default:
                    break;
            }

            if (service == null)
            {
                result = new InstallResult(false, "Nieobsługiwany producent: " + device.Vendor);
            }
            else
            {
                bool ok = data.Install ? service.RegisterApp(device, data) : service.RemoveApp(device, data);
                // The vendor's error message is fetched only when the call failed; on success null
                // is passed as the message.
                result = new InstallResult(ok, ok ? null : service.GetErrorMessage());
            }

            Console.WriteLine(JsonConvert.SerializeObject(result));
            return result.Result ? 0 : 1;
        }
    }
}
