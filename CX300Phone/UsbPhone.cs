/*
 * Drives a USB HID phone's keypad, hook switch and four-line text display for an IPhone host. Host
 * events and periodic states fill the in-memory display array through WriteLine. UpdateDisplay
 * then streams all four lines to the device as fixed-size output reports through SendReport. Init
 * must run first, since it stores the host, calls InitCX300 and sends the start-up report
 * sequence. Input reports come through the chained asynchronous read in GetInputReportData, and
 * OnInputReport decodes them into hook-switch and key calls on the host. lockObject_ keeps
 * multi-report sequences from interleaving between the timer thread and host calls.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;


using GenericHid;
using UsbPhoneInterface;
using Microsoft.Win32.SafeHandles;

namespace CX300Phone
{
    public partial class UsbPhone : IUsbPhone 
    {
        #region Definitions

        /// <summary>
        /// MyHid is used here only to query the input buffer count. Report sizes for every write
        /// come from MyHidWrite.Capabilities.
        /// </summary>
        GenericHid.Hid MyHid = new GenericHid.Hid();                                              // standardized HID Helper methods
        GenericHid.Hid MyHidRead = new GenericHid.Hid();                                          // standardized HID Helper methods
        GenericHid.Hid MyHidWrite = new GenericHid.Hid();                                         // standardized HID Helper methods
        GenericHid.Debugging MyDebugging = new GenericHid.Debugging();                            // standardized HID Helper methods
        GenericHid.DeviceManagement MyDeviceManagement = new GenericHid.DeviceManagement();       // standardized Windows device management methods

        /// <summary>
        /// All three handles are passed to each asynchronous read. Writes use writeHandle alone.
        /// </summary>
        private SafeFileHandle hidHandle;
        private SafeFileHandle readHandle;
        private SafeFileHandle writeHandle;

        private IAsyncResult ar;                                                                  // for BeginInvoke, EndInvoke
        private ReadInputReportDelegate MyReadInputReportDelegate;                                // initializes the delegate for ReadInputReportDelegate

        private Boolean myDeviceDetected = true;                                                  // True if the device is attached. False if not attached.

        private string hidUsage;
        private byte[] inputReportBuffer = new byte[128];                                         // Buffer for the report read from the device

        private GenericHid.Hid.InputReportViaInterruptTransfer myInputReport = new GenericHid.Hid.InputReportViaInterruptTransfer();     // report read via an interrupt transfer
        /// <summary>
        /// Signature of the background read. Handles go in, and the detected flag, report bytes and
        /// success flag come back through ref parameters that EndInvoke collects.
        /// </summary>
        private delegate void ReadInputReportDelegate(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref Boolean myDeviceDetected, ref byte[] readBuffer, ref bool success);

        #endregion

        /// <summary>
        /// OnInputReport dereferences this, so input reports need Init to have run.
        /// </summary>
        private IPhone host;
        private string[] display = new string[4];
        private System.Threading.Timer timer_;
        /// <summary>
        /// Guards the report sequences in Init, UpdateDisplay and WriteLineInt. C# lock is
        /// reentrant, so WriteLineInt can take it again inside UpdateDisplay.
        /// </summary>
        private object lockObject_ = new object();
        /// <summary>
        /// OnTimer shows this instead of the registered ID while idle or registering. Every call
        /// event except OnCallStarted resets it to empty.
        /// </summary>
        private string DialString = string.Empty;
        /// <summary>
        /// Last state given to OnTimer, which timerTick redraws on each tick.
        /// </summary>
        private PhoneState state_;
        public bool Init(IPhone phone)
        {
            // Empty strings rather than nulls, so the first UpdateDisplay can encode every line.
            for (int c = 0; c < 4; c++)
            {
                display[c] = string.Empty;
            }
            Logger.Log("Init");
            host = phone;


            // On failure Init returns false with host already stored but no report sent.
            if (!InitCX300())
            {
                return false;
            }
                
            // Sent under the lock so a timer-driven redraw cannot interleave its reports with the
            // start-up sequence.
            lock (lockObject_)
            {
                byte[] buffer = new byte[5];
                buffer[0] = 0x17; buffer[1] = 0x09; buffer[2] = 0x04; buffer[3] = 0x01; buffer[4] = 0x02;
                // This is the only feature report. It is dropped if it is longer than the device's
                // feature report length.
                SendFeatureReport(buffer);

                byte[] buffer2 = new byte[2];
                buffer2[0] = 0x13; buffer2[1] = 0x0f;
                SendReport(buffer2);

                byte[] buffer3 = new byte[3];
                buffer3[0] = 0x16;
                SendReport(buffer3);

                byte[] buffer4 = new byte[2];
                buffer4[0] = 0x02;
                SendReport(buffer4);

                byte[] buffer5 = new byte[2];
                buffer5[0] = 0x13; buffer5[1] = 0x0d;
                SendReport(buffer5);

                byte[] buffer6 = new byte[3];
                buffer6[0] = 0x16; buffer6[1] = 0x01;
                SendReport(buffer6);

                // The last five reports repeat TurnDisplayOn's three, then the pair UpdateDisplay
                // begins with.
                byte[] buffer7 = new byte[2];
                buffer7[0] = 0x13; buffer7[1] = 0x3d;
                SendReport(buffer7);

                byte[] buffer8 = new byte[2];
                buffer8[0] = 0x13; buffer8[1] = 0x1d;
                SendReport(buffer8);

                byte[] buffer9 = new byte[2];
                buffer9[0] = 0x13; buffer9[1] = 0x0d;
                SendReport(buffer9);

                byte[] buffer10 = new byte[2];
                buffer10[0] = 0x13; buffer10[1] = 0x15;
                SendReport(buffer10);

                byte[] buffer11 = new byte[2];
                buffer11[0] = 0x13; buffer11[1] = 0x0d;
                SendReport(buffer11);
            }

            
            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It returns after Close has cleared timer_ or before any
        /// state has arrived; otherwise it redraws from the stored state.
        /// </summary>
        private void timerTick(Object state)
        {
            if (timer_ == null)
            {
                return;
            }
            if (state_ == null)
            {
                return;
            }

            OnTimer(state_);
        }

        /// <summary>
        /// Equals bit 0 of byte 1 of the latest input report, true when the bit is set. Only
        /// OnInputReport changes it.
        /// </summary>
        private bool hookState_ = false;
        /// <summary>
        /// Sends the same three reports Init sends before its final pair. Every caller shown
        /// follows it with UpdateDisplay.
        /// </summary>
        public void TurnDisplayOn()
        {
            byte[] buffer5 = new byte[2];
            buffer5[0] = 0x13; buffer5[1] = 0x3d;
            SendReport(buffer5);

            byte[] buffer6 = new byte[2];
            buffer6[0] = 0x13; buffer6[1] = 0x1d;
            SendReport(buffer6);

            byte[] buffer7 = new byte[2];
            buffer7[0] = 0x13; buffer7[1] = 0x0d;
            SendReport(buffer7);
        }

        public void OnRinging(string name, string id)
        {
            Logger.Log("OnRinging");
            DialString = string.Empty;
            WriteLine(1, "Ringing...");
            WriteLine(2, id);

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnOutgoingCall(string name, string id)
        {
            Logger.Log("OnOutgoingCall");
            DialString = string.Empty;

            // Sent only while hookState_ is false, meaning the last report had bit 0 clear or none
            // has arrived. OnCallEnded sends report 0x02 with a zero second byte only when
            // hookState_ is true.
            if (hookState_ == false)
            {
                byte[] buffer3 = new byte[2];
                buffer3[0] = 0x02; buffer3[1] = 0x01;
                SendReport(buffer3);
            }

            WriteLine(1, "Dialing...");
            WriteLine(2, id);

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnIncomingCall(string name, string id)
        {
            Logger.Log("OnIncomingCall");
            DialString = string.Empty;
            WriteLine(1, "Incoming call");
            WriteLine(2, id);

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnCallStarted(string name, string id)
        {
            // Unlike the other call events, this keeps DialString.
            Logger.Log("OnCallStarted");
            WriteLine(1, "Connected");
            WriteLine(2, id);

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnCallEnded()
        {
            Logger.Log("OnCallEnded");
            DialString = string.Empty;

            if (hookState_ == true)
            {
                byte[] buffer3 = new byte[2];
                buffer3[0] = 0x02;
                SendReport(buffer3);
            }

            // PhoneWindow holds its refresh back 3 s (usbTimerDelay) after a call ends; timer_ then
            // waits as long, so it does not redraw the idle state over "Call Ended".
            if (timer_ != null)
            {
                timer_.Change(3000, 1000);
            }

            WriteLine(1, "Call Ended");
            WriteLine(2, "");
            WriteLine(3, "");
            WriteLine(4, "");

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnMute(bool state)
        {
            // Mute, speaker-phone and indicator events are only logged. Nothing is sent to the
            // device.
            Logger.Log("OnMute");
        }

        public void OnSpeakerPhone(bool state)
        {
            Logger.Log("OnSpeakerPhone");
        }

        public void OnDialStringChanged(string txt)
        {
            Logger.Log("OnDialStringChanged");
            DialString = txt;

            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnIndicator(Indicator ind)
        {
            Logger.Log("OnIndicator");
        }

        public void OnPresence(Presence ind)
        {
            // The presence value is ignored, and only the cached lines are resent.
            TurnDisplayOn();
            UpdateDisplay();
        }

        public void OnState(PhoneState state)
        {
            // A state change is drawn the same way as a timer tick.
            OnTimer(state);
        }

        public void OnTimer(PhoneState state)
        {
            Logger.Log("OnTimer");
            state_ = state;
            TimeSpan ts = state.CallTime;

            WriteLine(1, state.State.ToString());
            if (state.State == State.Connected)
            {
                WriteLine(3, ((int)ts.TotalMinutes).ToString("D2") + ":" + ts.Seconds.ToString("D2"));
            }
            else
            {
                WriteLine(3, "ПРИМЕР");
            }

            if (state.State == State.Idle || state.State == State.Registering)
            {
                if (DialString == string.Empty)
                {
                    WriteLine(2, state.RegisteredId);
                }
                else
                {
                    WriteLine(2, DialString);
                }
            }
            else if (state.State == State.Disconnecting)
            {
                WriteLine(2, "");
            }
            else
            {
                WriteLine(2, state.RemoteId);
            }

            DateTime dt = DateTime.Now;
            // Uses a zero-padded 24-hour clock, so 9:05 shows as "09:05".
            WriteLine(4, dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2"));
            UpdateDisplay();
        }

        public void SendCmd(byte[] buffer)
        {
            Logger.Log("SendCmd");
            // Raw caller bytes go out under SendReport's size rule, without taking lockObject_.
            SendReport(buffer);
        }

        public void Close()
        {
            // The timer is disposed first, so a tick that still runs sees timer_ null and returns.
            if (timer_ != null)
            {
                timer_.Dispose();
                timer_ = null;
            }

            Logger.Log("Close");
            byte[] buffer = new byte[2];
            buffer[0] = 0x13; buffer[1] = 0x0d;

            // The same two-byte report is sent five times.
            SendReport(buffer);
            SendReport(buffer);
            SendReport(buffer);
            SendReport(buffer);
            SendReport(buffer);
        }

        private void WriteLine( int index, string txt )
        {
            // index is 1-based, so any value outside 1 to 4 throws IndexOutOfRangeException.
            // Nothing reaches the device until UpdateDisplay runs.
            display[index-1] = txt;
        }

        private void UpdateDisplay()
        {
            // Two fixed reports and all four lines go out under one lock, so a timer redraw and a
            // host call cannot mix their reports.
            lock (lockObject_)
            {
                byte[] buffer11 = new byte[2];
                buffer11[0] = 0x13; buffer11[1] = 0x15;
                SendReport(buffer11);

                byte[] buffer12 = new byte[2];
                buffer12[0] = 0x13; buffer12[1] = 0x0d;
                SendReport(buffer12);

                for (int c = 0; c < 4; c++)
                {
                    WriteLineInt(c + 1, display[c]);
                }
            }
        }
        /// <summary>
        /// Sends a header report (0x14, line number, 0x80), then 18-byte reports. Each holds 0x15,
        /// a flag byte and up to 16 text bytes; the last carries flag 0x80 and the others 0x00.
        /// </summary>
        private void WriteLineInt( int index, string txt )
        {
            lock (lockObject_)
            {
                Logger.Log("WriteLine:" + index.ToString() + "," + txt);
                // Text is encoded as UTF-16 little-endian. A null txt throws ArgumentNullException
                // here.
                byte[] textBytes = Encoding.Unicode.GetBytes(txt);
                byte[] buffer = new byte[18];

                byte[] header = new byte[3];
                header[0] = 0x14;
                header[1] = (byte)(index & 0xff);
                header[2] = 0x80;
                SendReport(header);

                int len = textBytes.Length;
                // Example: "Connected" has 9 characters, so 18 bytes. sendNum is 1, and the loop
                // sends bytes 0-15. len then becomes 2, and the final report carries bytes 16-17.
                // An empty text, or one whose byte count is a multiple of 16, still ends with a
                // final report holding no text.
                int sendNum = textBytes.Length / 16;
                for (int c = 0; c < sendNum; c++)
                {
                    Array.Copy( textBytes, c * 16, buffer, 2, 16 );
                    buffer[0] = 0x15;
                    buffer[1] = 0x00;
                    SendReport(buffer);
                    // Clearing leaves zeros after the remaining bytes in the final report.
                    Array.Clear(buffer, 0, 18);
                }

                len = textBytes.Length % 16;
                Array.Copy(textBytes, textBytes.Length - len, buffer, 2, len);
                buffer[0] = 0x15;
                buffer[1] = 0x80;
                SendReport(buffer);
            }
        }

        /// <summary>
        /// Completion callback of the asynchronous read. EndInvoke collects the ref outputs. On
        /// success the next read starts before this report is handled, so reading continues while
        /// the host processes it. A failed read starts nothing, which ends the chain.
        /// </summary>
        private void GetInputReportData(IAsyncResult ar)
        {
            byte[] readBuffer = null;
            bool success = false;
            try
            {
                ReadInputReportDelegate del = (ReadInputReportDelegate)ar.AsyncState;
                del.EndInvoke(ref myDeviceDetected, ref readBuffer, ref success, ar);
                if (ar.IsCompleted)
                {
                    if (success == true) 
                    {
                        // The delegate is passed as the state object, and the next completion
                        // casts it back from AsyncState.
                        ar = MyReadInputReportDelegate.BeginInvoke(hidHandle, readHandle, writeHandle, ref myDeviceDetected, ref readBuffer, ref success, new AsyncCallback(GetInputReportData), MyReadInputReportDelegate);
                        OnInputReport(readBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #region Input and Feature Connections

        /// <summary>
        /// Retrieves the number of input buffers.
        /// </summary>
        private void GetInputReportBufferSize()
        {
            int numberOfInputBuffers = 0;
            try
            {
                // ***
                // API call:GetNumberofInputBuffers
                //
                // Purpose: Retrieves the number of Input buffers used by the host side
                //
                // Accepts:
                // A handle returned by CreateFile.
                // A pointer to the location that will receive the number of report buffers
                //
                // Returns: True on success, False on failure.
                // ***

                MyHid.GetNumberOfInputBuffers(hidHandle, ref numberOfInputBuffers);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a feature report via a control transfer.
        /// </summary>
        private void SendFeatureReport(byte[] buffer)
        {
            GenericHid.Hid.OutFeatureReport myOutFeatureReport = new GenericHid.Hid.OutFeatureReport();
            // Nothing is sent when the device reports no feature report length. A buffer longer
            // than that length is dropped without error, and a shorter one is zero-padded.
            if (MyHidWrite.Capabilities.FeatureReportByteLength > 0)
            {
                byte[] outFeatureReportBuffer = new byte[MyHidWrite.Capabilities.FeatureReportByteLength];
                if (buffer.Length > outFeatureReportBuffer.Length)
                {
                    return;
                }
                for (int i = 0; i < buffer.Length; i++)
                {
                    outFeatureReportBuffer[i] = buffer[i];
                }
                myOutFeatureReport.Write(outFeatureReportBuffer, writeHandle);
            }
          
        }

        /// <summary>
        ///Sends an output report via a control transfer.
        /// </summary>
        private void SendReport(byte[] buffer)
        {
            // Output reports follow the same rule, sized from MyHidWrite.Capabilities. For
            // example, with an 8-byte length a 2-byte command goes out as those two bytes and six
            // zeros.
            if (MyHidWrite.Capabilities.OutputReportByteLength > 0)
            {
                byte[] outputReportBuffer = new byte[MyHidWrite.Capabilities.OutputReportByteLength];
                outputReportBuffer[0] = 0; // This device uses no Report ID, so set byte zero to zero.

                if (buffer.Length > outputReportBuffer.Length)
                {
                    return;
                }
                // The copy starts at index 0, so the caller's first byte replaces the zero set
                // above.
                for (int i = 0; i < buffer.Length; i++)
                {
                    outputReportBuffer[i] = buffer[i];
                }
                GenericHid.Hid.OutputReportViaControlTransfer myOutputReport;
                myOutputReport = new GenericHid.Hid.OutputReportViaControlTransfer();
                myOutputReport.Write(outputReportBuffer, writeHandle);
            }
        }

        private void OnInputReport( byte[] buffer )
        {

            // The raw report goes to the host first. Decoding then reads bytes 1 and 2, so the
            // buffer needs at least three bytes.
            host.OnReport(buffer);

            // Fires only when bit 0 disagrees with hookState_. For example, with hookState_ false
            // and the bit set, the test is true, so hookState_ becomes true and the host gets
            // HookSwitch(true).
            if ( ( ( buffer[1] & 0x01 ) == 0 )== hookState_ )
            {
                hookState_ = !hookState_;
                Logger.Log("HookSwitch:" + hookState_.ToString());
                host.HookSwitch(hookState_);
            }
            
            // Codes 1 to 10 map to '0' to '9' by subtracting one, so code 1 gives '0' and code 10
            // gives '9'. Codes 11 and 12 give '*' and '#', and other values give no key.
            if (buffer[2] > 0 && buffer[2] < 11)
            {
                Logger.Log("Key:" + (char)('0' + buffer[2] - 1));
                host.Key((char)('0' + buffer[2] - 1));
            }
            if (buffer[2] == 11)
            {
                Logger.Log("'*'");
                host.Key('*');
            }
            if (buffer[2] == 12)
            {
                Logger.Log("'#'");
                host.Key('#');
            }
            // This check is independent of byte 2, so one report can yield both a key and a
            // backspace.
            if ((buffer[1] & 0x20) != 0)
            {
                Logger.Log("Key:BACKSPACE");
                host.Key(KeyType.KEY_BACKSPACE);
            }
        }

        #endregion



    }
}
