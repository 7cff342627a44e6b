using System;
using System.IO;
using System.Threading;

namespace CX300Phone
{
    public partial class UsbPhone
    {
        // USB ids of the CX300 handset
        private const Int32 VendorId = 0x095D;
        private const Int32 ProductId = 0x9201;

        /// <summary>
        /// Finds the handset, opens one handle for queries, one for reading and one for writing,
        /// reads their capabilities, and starts the interrupt read loop that GetInputReportData
        /// continues. Returns false if no handset is attached.
        /// </summary>
        private bool InitCX300()
        {
            String devicePathName = String.Empty;
            myDeviceDetected = MyDeviceManagement.FindDevice(VendorId, ProductId, ref devicePathName);
            if (!myDeviceDetected)
            {
                Logger.Log("CX300 not found");
                return false;
            }
            Logger.Log("CX300:" + devicePathName);

            hidHandle = MyHid.OpenDevice(devicePathName, FileAccess.Read);
            readHandle = MyHidRead.OpenDevice(devicePathName, FileAccess.Read);
            writeHandle = MyHidWrite.OpenDevice(devicePathName, FileAccess.Write);

            MyHid.GetDeviceCapabilities(hidHandle);
            MyHidRead.GetDeviceCapabilities(readHandle);
            MyHidWrite.GetDeviceCapabilities(writeHandle);

            hidUsage = MyHid.GetHIDUsage(MyHid.Capabilities);
            Logger.Log("Usage:" + hidUsage);

            GetInputReportBufferSize();

            // Each finished read calls GetInputReportData, which starts the next one.
            bool success = false;
            MyReadInputReportDelegate = new ReadInputReportDelegate(myInputReport.Read);
            ar = MyReadInputReportDelegate.BeginInvoke(hidHandle, readHandle, writeHandle, ref myDeviceDetected, ref inputReportBuffer, ref success, new AsyncCallback(GetInputReportData), MyReadInputReportDelegate);

            // Redraws the display from the last state every second; timerTick skips until OnTimer
            // has been called.
            timer_ = new System.Threading.Timer(new TimerCallback(timerTick), null, 1000, 1000);
            return true;
        }
    }
}
