/*
 * Runs a SocketPort subclass against a loopback TCP peer to check sending, replies, reopening and
 * resending. Frames are four bytes, 02 id payload 03. The peer reads four-byte frames, records
 * each id and, when asked to, answers with 55 02 id 5A 03, whose leading 55 is not a valid frame
 * start for the port. TestFrameFactory uses the second byte of a received frame as its id.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SerialPort;
using Xunit;

namespace Tests.SerialPort
{
    public class SocketPortTests
    {
        /// <summary>Frames of this test: 02 id payload 03.</summary>
        private class TestSendFrame : SendFrame
        {
            public TestSendFrame(long id) : base(id) { }

            public override List<byte> ToBytes()
            {
                // The id is cast to a byte, so ids above 255 wrap; 0x41 is a fixed payload.
                return new List<byte> { 0x02, (byte)Id, 0x41, 0x03 };
            }
        }

        private class TestReceiveFrame : ReceiveFrame
        {
            public TestReceiveFrame(long id, List<byte> data) : base(id, data) { }
            public byte Payload { get; private set; }
            /// <summary>
            /// RawData[2] is the payload after 02 and the id; Validate accepts exactly four bytes
            /// only.
            /// </summary>
            protected override void FromBytes() { Payload = RawData[2]; }
            protected override bool Validate() { return RawData.Count == 4; }
        }

        private class TestFrameFactory : IFrameFactory
        {
            public ReceiveFrame CreateFrame(List<byte> bytes, Port originPort)
            {
                return ReceiveFrame.FrameFromBytes<TestReceiveFrame>(bytes[1], bytes, originPort);
            }
        }

        private class TestSocketPort : SocketPort
        {
            public TestSocketPort(int port) : base("test", "127.0.0.1", port, new TestFrameFactory()) { }
            /// <summary>
            /// Only 02 starts a frame, a frame ends at four bytes with 03 last, and ProcessBuffer
            /// turns false once more than four bytes are buffered.
            /// </summary>
            protected override bool ValidByteFrameStart(List<byte> alreadyReceived) { return alreadyReceived[0] == 0x02; }
            protected override bool CheckFrameStart(List<byte> alreadyReceived) { return true; }
            protected override bool HasFrameEnded(List<byte> alreadyReceived) { return alreadyReceived.Count == 4 && alreadyReceived[3] == 0x03; }
            protected override bool ProcessBuffer(List<byte> alreadyReceived) { return alreadyReceived.Count <= 4; }
            protected override bool IsFrameValid(List<byte> alreadyReceived) { return true; }
        }

        /// <summary>The peer on 127.0.0.1: takes one connection after another, counts the frames it gets and answers each when asked to.</summary>
        private static TcpListener StartPeer(bool answer, List<byte> received)
        {
            // Port 0 lets the system pick a free port, which the tests read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // Connections are accepted one after another, so a reopened port is served
                    // too; TcpListener.Stop makes AcceptTcpClient throw SocketException, which
                    // ends the thread.
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var buffer = new byte[4];
                            while (ReadFrame(stream, buffer))
                            {
                                // Locked because the test thread reads the same list.
                                lock (received) { received.Add(buffer[1]); }
                                if (answer)
                                {
                                    stream.Write(new byte[] { 0x55, 0x02, buffer[1], 0x5A, 0x03 }, 0, 5);
                                }
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                    // The test stopped the listener.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static bool ReadFrame(NetworkStream stream, byte[] buffer)
        {
            // A read may return fewer bytes than asked for, so it loops until four arrive; a
            // result of zero means the client closed, which ends this connection.
            for (var read = 0; read < 4; )
            {
                var n = stream.Read(buffer, read, 4 - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private static TestReceiveFrame SendAndWait(TestSocketPort port, long id)
        {
            TestReceiveFrame reply = null;
            var done = new ManualResetEventSlim();
            // Only the first callback is used: it stores the reply and sets the event, and the
            // test waits up to 5000 ms for it.
            port.Send(new TestSendFrame(id), (s, r) => { reply = (TestReceiveFrame)r; done.Set(); }, s => { }, (s, r) => { }, 1, 2000);
            Assert.True(done.Wait(5000));
            return reply;
        }

        [Fact]
        public void ReplyArrivesThroughTheReceivedCallback()
        {
            var received = new List<byte>();
            var listener = StartPeer(true, received);
            var port = new TestSocketPort(((IPEndPoint)listener.LocalEndpoint).Port);
            port.Open();

            var reply = SendAndWait(port, 7);

            port.Close();
            // The reply carries the sent id, the peer's payload 5A and the port it came through.
            Assert.Equal(7, reply.Id);
            Assert.Equal(0x5A, reply.Payload);
            Assert.Same(port, reply.OriginPort);

            // A closed port opens again on the same socket.
            port.Open();
            Assert.Equal(8, SendAndWait(port, 8).Id);
            port.Close();
            listener.Stop();
        }

        [Fact]
        public void WithoutReplyTheFrameIsResentForEachRetryThenTimesOut()
        {
            var received = new List<byte>();
            var listener = StartPeer(false, received);
            var port = new TestSocketPort(((IPEndPoint)listener.LocalEndpoint).Port);
            port.Open();
            var timedOut = new ManualResetEventSlim();
            var answered = false;

            // No answers come, and with 2 as the last argument the peer receives id 9 three times
            // before the timeout callback fires; the reply callback never runs.
            port.Send(new TestSendFrame(9), (s, r) => answered = true, s => timedOut.Set(), (s, r) => { }, 1, 200, 2);

            Assert.True(timedOut.Wait(5000));
            port.Close();
            listener.Stop();
            Assert.False(answered);
            lock (received)
            {
                Assert.Equal(new byte[] { 9, 9, 9 }, received);
            }
        }
    }
}
