// Stand-in for the Windows HID helpers (GenericHid: Hid, DeviceManagement, Debugging) and for a
// CX300 USB handset attached to them. There is one handset, set up by two environment variables:
//   CX300_HID_INPUT   an existing file or named pipe (mkfifo); each line written to it is one input
//                     report in hex, e.g. "00 01 00" (byte 1 bit 0 = handset lifted, bit 0x20 =
//                     backspace; byte 2 = key, 1..10 = '0'..'9', 11 = '*', 12 = '#').
//   CX300_HID_OUTPUT  a file; every report the program sends is appended to it as a hex line
//                     ("output ..." or "feature ..."), and each finished display line as
//                     "display N: text".
// With either variable unset, or the input missing, no handset is attached.

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace GenericHid
{
    internal static class Handset
    {
        public const Int32 VendorId = 0x095D;
        public const Int32 ProductId = 0x9201;

        // The sizes the reports of the CX300 need: byte 0 plus hook/backspace and key for input,
        // command, flag and 16 bytes of text for output, 5 bytes for the feature report.
        public const Int16 InputReportByteLength = 3;
        public const Int16 OutputReportByteLength = 18;
        public const Int16 FeatureReportByteLength = 5;

        private class Output
        {
            public StreamWriter Writer;
            public Int32 Line;
            public MemoryStream Text = new MemoryStream();
        }

        private static Dictionary<SafeFileHandle, StreamReader> inputs = new Dictionary<SafeFileHandle, StreamReader>();
        private static Dictionary<SafeFileHandle, Output> outputs = new Dictionary<SafeFileHandle, Output>();

        /// <summary>
        /// The device path of the handset (the input file), or null when none is attached.
        /// </summary>
        public static String Find()
        {
            String input = Environment.GetEnvironmentVariable("CX300_HID_INPUT");
            String output = Environment.GetEnvironmentVariable("CX300_HID_OUTPUT");
            if (String.IsNullOrEmpty(input) || String.IsNullOrEmpty(output) || !File.Exists(input))
            {
                return null;
            }
            return input;
        }

        /// <summary>
        /// A write handle appends to the output file; any other handle reads the input. The input is
        /// opened for reading and writing, so a named pipe opens without waiting for a writer and
        /// never reaches its end.
        /// </summary>
        public static SafeFileHandle Open(String devicePathName, FileAccess access)
        {
            lock (inputs)
            {
                FileStream fs;
                if (access == FileAccess.Write)
                {
                    fs = new FileStream(Environment.GetEnvironmentVariable("CX300_HID_OUTPUT"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    Output output = new Output();
                    output.Writer = new StreamWriter(fs, new UTF8Encoding(false));
                    output.Writer.AutoFlush = true;
                    outputs[fs.SafeFileHandle] = output;
                }
                else
                {
                    fs = new FileStream(devicePathName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    inputs[fs.SafeFileHandle] = new StreamReader(fs, Encoding.ASCII);
                }
                return fs.SafeFileHandle;
            }
        }

        /// <summary>
        /// Waits for the next input report line, as a read from the device waits for the next report.
        /// At the end of a plain file it looks again every 100 ms. Lines that are not hex are skipped.
        /// </summary>
        public static Byte[] Read(SafeFileHandle readHandle)
        {
            StreamReader reader;
            lock (inputs)
            {
                reader = inputs[readHandle];
            }
            while (true)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    Thread.Sleep(100);
                    continue;
                }
                String hex = line.Replace(" ", "").Replace("\t", "");
                Byte[] report = new Byte[InputReportByteLength];
                try
                {
                    for (int i = 0; i < hex.Length / 2 && i < report.Length; i++)
                    {
                        report[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                    }
                }
                catch (FormatException)
                {
                    continue;
                }
                if (hex.Length > 0)
                {
                    return report;
                }
            }
        }

        /// <summary>
        /// Records a report. A display line is sent as 0x14 line 0x80, then 0x15 chunks of 16 bytes
        /// of UTF-16LE text, the last flagged 0x80; the finished line is recorded as text too.
        /// </summary>
        public static Boolean Write(String kind, Byte[] report, SafeFileHandle writeHandle)
        {
            lock (inputs)
            {
                Output output = outputs[writeHandle];
                output.Writer.WriteLine(kind + " " + BitConverter.ToString(report).Replace("-", " "));
                if (kind == "output" && report[0] == 0x14)
                {
                    output.Line = report[1];
                    output.Text.SetLength(0);
                }
                if (kind == "output" && report[0] == 0x15)
                {
                    output.Text.Write(report, 2, report.Length - 2);
                    if (report[1] == 0x80)
                    {
                        String text = Encoding.Unicode.GetString(output.Text.ToArray()).TrimEnd('\0');
                        output.Writer.WriteLine("display " + output.Line + ": " + text);
                    }
                }
                return true;
            }
        }
    }
}
