using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CX300Phone;
using UsbPhoneInterface;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The CX300 handset through the GenericHid stand-in: the test plays PhoneWindow's
    /// part (IPhone), feeds input reports into CX300_HID_INPUT and reads CX300_HID_OUTPUT.
    /// </summary>
    public class CX300Tests
    {
        // Records the handset's calls into the phone, as PhoneWindow receives them.
        class Host : IPhone
        {
            /// <summary>
            /// A thread-safe queue: the callbacks add strings such as "hook True" or "key 9", and
            /// the test takes them one at a time with a timeout.
            /// </summary>
            public BlockingCollection<string> Events = new BlockingCollection<string>();
            public void Dial(string number) { }
            public void Key(char key) { Events.Add("key " + key); }
            public void Key(KeyType key) { Events.Add("key " + key); }
            public void HookSwitch(bool hook) { Events.Add("hook " + hook); }
            public void Mute(bool state) { }
            public void HeadSet(bool state) { }
            public void SpeakerPhone(bool state) { }
            public CallDetailes GetCallDetailes() { return new CallDetailes(); }
            public void OnReport(byte[] report) { }
        }

        // A handset set up by the environment variables, opened by Init as SelectUSBPhone does.
        class Handset : IDisposable
        {
            public UsbPhone Phone = new UsbPhone();
            public Host Host = new Host();
            public bool Found;
            string dir, input, output;

            public Handset()
            {
                dir = Path.Combine(Path.GetTempPath(), "cx300-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                input = Path.Combine(dir, "input");
                output = Path.Combine(dir, "output");
                // The input file must exist before Init, because Find returns null for a missing
                // input and no handset would be found.
                File.WriteAllText(input, "");
                Environment.SetEnvironmentVariable("CX300_HID_INPUT", input);
                Environment.SetEnvironmentVariable("CX300_HID_OUTPUT", output);
                Found = Phone.Init(Host);
                // Clearing the input variable after Init keeps this handset from being found by
                // another UsbPhone created later in the process. The handle that is already open
                // keeps reading the file.
                Environment.SetEnvironmentVariable("CX300_HID_INPUT", null);
            }

            public void Press(string report)
            {
                // Append with FileShare.ReadWrite is needed because the phone's reader holds the
                // same file open; each written line becomes one input report.
                using (var w = new StreamWriter(new FileStream(input, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    w.WriteLine(report);
                }
            }

            public string Next()
            {
                string e;
                // Returns "nothing" after five seconds, so a missing event fails the assertion
                // instead of hanging the test.
                return Host.Events.TryTake(out e, 5000) ? e : "nothing";
            }

            // The recorded reports, "output|feature XX XX ...".
            public List<string> Reports()
            {
                using (var r = new StreamReader(new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // Splitting on '\n' and then trimming drops the '\r' that WriteLine leaves.
                    // The "display N:" lines are filtered out, so only the raw reports remain.
                    return r.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("output ") || l.StartsWith("feature ")).ToList();
                }
            }

            // The display as the reports left it: 0x14 <line> 0x80 starts a line, 0x15 <flag> carries
            // 16 bytes of UTF-16LE text, flag 0x80 ends it.
            public string[] Display()
            {
                var lines = new string[4];
                int line = 0;
                var text = new List<byte>();
                foreach (string r in Reports().Where(l => l.StartsWith("output ")))
                {
                    // Substring(7) skips the "output " prefix before the hex bytes are parsed.
                    byte[] b = r.Substring(7).Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();
                    if (b[0] == 0x14)
                    {
                        line = b[1];
                        text.Clear();
                    }
                    // Only full 18-byte text chunks are counted; shorter reports with a 0x15 first
                    // byte are ignored.
                    if (b[0] == 0x15 && b.Length == 18)
                    {
                        text.AddRange(b.Skip(2));
                        if (b[1] == 0x80)
                        {
                            lines[line - 1] = Encoding.Unicode.GetString(text.ToArray()).TrimEnd('\0');
                        }
                    }
                }
                return lines;
            }

            public void Dispose()
            {
                Phone.Close();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Padded(5, 0x17, 0x09) gives "17 09 00 00 00": zeros fill the report out to the given
        /// length.
        /// </summary>
        static string Padded(int length, params byte[] report)
        {
            var b = new byte[length];
            report.CopyTo(b, 0);
            return BitConverter.ToString(b).Replace("-", " ");
        }

        [Fact]
        public void Init_SendsStartUpSequence_AndFailsWithNoHandset()
        {
            // Cleared first so that this UsbPhone finds no handset, whatever an earlier test left
            // in the environment.
            Environment.SetEnvironmentVariable("CX300_HID_INPUT", null);
            var none = new UsbPhone();
            Assert.False(none.Init(new Host()));
            none.Close();

            using (var h = new Handset())
            {
                Assert.True(h.Found);
                // Init must send exactly one feature report, padded to 5 bytes, and then these ten
                // output reports in this order, each padded to 18 bytes.
                var expected = new List<string> { "feature " + Padded(5, 0x17, 0x09, 0x04, 0x01, 0x02) };
                byte[][] outputs = { new byte[] { 0x13, 0x0f }, new byte[] { 0x16 }, new byte[] { 0x02 }, new byte[] { 0x13, 0x0d },
                    new byte[] { 0x16, 0x01 }, new byte[] { 0x13, 0x3d }, new byte[] { 0x13, 0x1d }, new byte[] { 0x13, 0x0d },
                    new byte[] { 0x13, 0x15 }, new byte[] { 0x13, 0x0d } };
                expected.AddRange(outputs.Select(o => "output " + Padded(18, o)));
                Assert.Equal(expected, h.Reports());
            }
        }

        [Fact]
        public void InputReports_RaiseHookSwitchAndKeys()
        {
            using (var h = new Handset())
            {
                // In byte 1, 0x01 means lifted and 0x20 means backspace, so 0x21 is backspace with
                // the handset lifted. Byte 2 holds the key, from 1 ('0') to 12 ('#').
                var steps = new[] {
                    new[] { "00 01 00", "hook True" },      // lifted
                    new[] { "00 01 01", "key 0" },
                    new[] { "00 01 0A", "key 9" },
                    new[] { "00 01 0B", "key *" },
                    new[] { "00 01 0C", "key #" },
                    new[] { "00 21 00", "key KEY_BACKSPACE" },
                    new[] { "00 00 00", "hook False" },     // put down
                };
                foreach (var step in steps)
                {
                    h.Press(step[0]);
                    Assert.Equal(step[1], h.Next());
                }
                string extra;
                // After the last step, no further event may arrive within 300 ms.
                Assert.False(h.Host.Events.TryTake(out extra, 300), "unexpected " + extra);
            }
        }

        [Fact]
        public void Display_ShowsRingingCallEndedAndCallTime()
        {
            using (var h = new Handset())
            {
                h.Phone.OnRinging("Anna", "1001");
                Assert.Equal(new[] { "Ringing...", "1001", "", "" }, h.Display());

                h.Phone.OnCallEnded();
                Assert.Equal(new[] { "Call Ended", "", "", "" }, h.Display());

                var state = new PhoneState { State = State.Connected, RemoteId = "1002", CallTime = TimeSpan.FromSeconds(75) };
                h.Phone.OnTimer(state);
                string[] display = h.Display();
                Assert.Equal(new[] { "Connected", "1002", "01:15" }, display.Take(3));
                Assert.Matches(@"^\d\d:\d\d$", display[3]);
            }
        }

        [Fact]
        public void CallEnded_IsNotRedrawnByTheHandsetTimerWhilePhoneWindowHoldsBack()
        {
            using (var h = new Handset())
            {
                h.Phone.OnTimer(new PhoneState { State = State.Idle, RegisteredId = "1000" });
                h.Phone.OnCallEnded();
                // Gives the handset time to redraw on its own; the Call Ended screen must still be
                // shown afterwards.
                System.Threading.Thread.Sleep(1500);
                Assert.Equal("Call Ended", h.Display()[0]);
            }
        }
    }
}
