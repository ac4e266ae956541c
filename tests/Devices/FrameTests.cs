/*
 * Checks frame encoding and decoding without the shared device fixture. It covers the byte layout
 * of a set-password request, rejection of an event reply with a non-BCD date, and reassembly of an
 * event reply that reaches the port in two pieces. The last test makes its own socat pair and
 * plays the device with a plain SerialPort. It answers the port's request with Device.BuildFrame,
 * reusing the request's frame id.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AccesstoolDevice;
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.Operations.GetEventos;
using AccesstoolLite.Communication.Operations.SetPassword;
using SerialPort;
using Xunit;

namespace Tests.Devices
{
    public class FrameTests
    {
        [Fact]
        public void SendFrameStuffsInnerAaAndSumsTheUnstuffedBytes()
        {
            var frame = new SetPasswordSendFrame(0x05, new byte[] { 0x31, 0x32, 0xAA, 0x34, 0x35, 0x36 }, new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 });

            // The frame id 0x05 passed first appears as the third byte. The 0xAA inside the new
            // password goes out as 0x77 0xAA, while the leading 0xAA and the closing FF AA are
            // sent as they are.
            Assert.Equal(new byte[] { 0x00, 0xAA, 0x05, 0xD2, 0x0C, 0x31, 0x32, 0x77, 0xAA, 0x34, 0x35, 0x36, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0xAF, 0xFF, 0xAA },
                frame.ToBytes());
        }

        private static byte[] EventData(byte month)
        {
            // BCD 24-mm-05 10:20:30, code bytes AA 12 34, channel 2, code type 0.
            return new byte[] { 0x24, month, 0x05, 0x10, 0x20, 0x30, 0, 0, 0, 0xAA, 0x12, 0x34, 0, 0, 0x10 };
        }

        [Fact]
        public void EventFrameWithADateThatIsNotBcdIsRejected()
        {
            // Month byte 0x1A has a low digit above 9, so it is not a valid BCD value.
            var frame = ReceiveFrame.FrameFromBytes<GetEventosReceiveFrame>(1, new List<byte>(Device.BuildFrame(1, 4, EventData(0x1A))), null);

            Assert.False(frame.IsValid);
        }

        [Fact]
        public void ReplySplitAcrossReadsWithAStuffedAaIsReassembled()
        {
            var a = Path.Combine(Path.GetTempPath(), "accesstool-splitA");
            var b = Path.Combine(Path.GetTempPath(), "accesstool-splitB");
            File.Delete(a);
            File.Delete(b);
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + a + " pty,raw,echo=0,link=" + b) { UseShellExecute = false });
            try
            {
                SpinWait.SpinUntil(() => File.Exists(a) && File.Exists(b), 5000);
                var port = new AccesstoolPort("split", a);
                var peer = new System.IO.Ports.SerialPort(b, 57600) { ReadTimeout = 5000 };
                peer.Open();
                port.Open();
                GetEventosReceiveFrame received = null;
                var done = new ManualResetEventSlim();

                port.Send(new GetEventosSendFrame(port.GetNextFrameId(), "000000"), (s, r) => { received = (GetEventosReceiveFrame)r; done.Set(); }, s => { }, (s, r) => { }, 1, 5000);
                var request = new List<byte>();
                // The request is read byte by byte until it ends in FF AA. request[2] is its frame
                // id, passed to the reply so the two match.
                while (request.Count < 2 || request[request.Count - 2] != 0xFF || request[request.Count - 1] != 0xAA)
                {
                    request.Add((byte)peer.ReadByte());
                }
                var reply = Device.BuildFrame(request[2], 4, EventData(0x03));
                // The cut falls right after the first 0x77, the byte the first test shows before a
                // stuffed 0xAA, so the stuffed pair is split between two writes. The 100 ms pause
                // makes it likely the port gets them as separate reads.
                var split = System.Array.IndexOf(reply, (byte)0x77) + 1;
                peer.Write(reply, 0, split);
                Thread.Sleep(100);
                peer.Write(reply, split, reply.Length - split);

                Assert.True(done.Wait(5000));
                port.Close();
                peer.Close();
                Assert.True(received.IsValid);
                // Month byte 0x03 decodes as March. The code bytes AA 12 34 come back in reverse
                // order as "3412AA".
                Assert.Equal(new System.DateTime(2024, 3, 5, 10, 20, 30), received.Fecha);
                Assert.Equal(2, received.Canal);
                Assert.Equal("3412AA", received.Codigo);
            }
            finally
            {
                socat.Kill();
                socat.WaitForExit();
            }
        }
    }
}
