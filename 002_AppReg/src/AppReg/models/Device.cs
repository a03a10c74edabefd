/*
 * Pairs a device address with its vendor; both are set only in the constructor.
 */
namespace AppReg.models
{ 
    public class Device
    {
        public string Address { get; private set; }
        public DeviceVendor Vendor { get; private set; }

        public Device(string address, DeviceVendor vendor)
        {
            Vendor = vendor;
            Address = address;
        }
    }
}
