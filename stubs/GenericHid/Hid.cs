// Stand-in for the Windows HID helpers of GenericHid (HidD_/HidP_ calls, ReadFile/WriteFile on the
// device); the device behind it is the CX300 handset of Handset.cs.

using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace GenericHid
{
    /// <summary>
    /// The capabilities a HID device reports (HIDP_CAPS).
    /// </summary>
    public struct HIDP_CAPS
    {
        public Int16 Usage;
        public Int16 UsagePage;
        public Int16 OutputReportByteLength;
        public Int16 FeatureReportByteLength;
    }

    public class Hid
    {
        public HIDP_CAPS Capabilities;

        /// <summary>
        /// Opens a handle to the device: FileAccess.Write for sending reports, FileAccess.Read for
        /// reading input reports and for the queries below.
        /// </summary>
        public SafeFileHandle OpenDevice(String devicePathName, FileAccess access)
        {
            return Handset.Open(devicePathName, access);
        }

        /// <summary>
        /// Reads the device's capabilities into Capabilities and returns them.
        /// </summary>
        public HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            Capabilities.UsagePage = 0x0B;      // telephony
            Capabilities.Usage = 0x01;          // phone
            Capabilities.OutputReportByteLength = Handset.OutputReportByteLength;
            Capabilities.FeatureReportByteLength = Handset.FeatureReportByteLength;
            return Capabilities;
        }

        /// <summary>
        /// The top-level usage of the device as text.
        /// </summary>
        public String GetHIDUsage(HIDP_CAPS MyCapabilities)
        {
            return "UsagePage " + MyCapabilities.UsagePage.ToString("X2") + ", Usage " + MyCapabilities.Usage.ToString("X2");
        }

        /// <summary>
        /// The number of input reports the host buffers for the device (the Windows default, 32).
        /// </summary>
        public Boolean GetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, ref Int32 numberOfInputBuffers)
        {
            numberOfInputBuffers = 32;
            return true;
        }

        public class InputReportViaInterruptTransfer
        {
            /// <summary>
            /// Waits for the next input report and returns it in a new buffer. success is false when
            /// the read fails (the handle was closed).
            /// </summary>
            public void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref Boolean myDeviceDetected, ref Byte[] inputReportBuffer, ref Boolean success)
            {
                try
                {
                    inputReportBuffer = Handset.Read(readHandle);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
            }
        }

        public class OutputReportViaControlTransfer
        {
            public Boolean Write(Byte[] outputReportBuffer, SafeFileHandle writeHandle)
            {
                return Handset.Write("output", outputReportBuffer, writeHandle);
            }
        }

        public class OutFeatureReport
        {
            public Boolean Write(Byte[] outFeatureReportBuffer, SafeFileHandle writeHandle)
            {
                return Handset.Write("feature", outFeatureReportBuffer, writeHandle);
            }
        }
    }
}
