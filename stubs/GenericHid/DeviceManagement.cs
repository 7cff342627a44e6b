// Stand-in for GenericHid's Windows device management (SetupDi device lookup) and its Debugging
// helper; the only device it finds is the CX300 handset of Handset.cs.

using System;

namespace GenericHid
{
    public class DeviceManagement
    {
        /// <summary>
        /// Looks for an attached HID device with these USB ids and returns its path; false if none.
        /// </summary>
        public Boolean FindDevice(Int32 vendorId, Int32 productId, ref String devicePathName)
        {
            String path = Handset.Find();
            if (path == null || vendorId != Handset.VendorId || productId != Handset.ProductId)
            {
                return false;
            }
            devicePathName = path;
            return true;
        }
    }

    public class Debugging
    {
    }
}
