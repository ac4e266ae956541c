// Stand-in for an access-control device on a serial line: it is not the real device's firmware,
// only a plain peer that holds what a device holds and answers the frames AccesstoolLite sends,
// in the frame format that AccesstoolLite's BaseSendFrame and AccesstoolPort fix.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace AccesstoolDevice
{
    public class StoredEvent
    {
        public DateTime Fecha;
        public int Canal;
        public byte TipoCodigo;
        public string Codigo;
    }

    public class Device
    {
        private const byte GetInfo = 0x01, SetPassword = 0x02, SetFecha = 0x03, GetEventos = 0x04, SetDeviceConfiguration = 0x05;
        private const byte Ok = 0x00, PasswordIncorrecto = 0x01;

        public string Type = "ACL";
        public string Serial = "00001";
        /// <summary>Hardware, firmware, boot and software versions: two hex digits each.</summary>
        public string[] Versions = { "10", "10", "10", "10" };
        public string Password = "000000";
        public byte Channels;
        public List<StoredEvent> Events = new List<StoredEvent>();
        /// <summary>A silent device counts the frames it gets and answers none.</summary>
        public bool Silent;
        public int FramesReceived;
        private TimeSpan _clockOffset;

        public DateTime Clock
        {
            get { return DateTime.Now + _clockOffset; }
            set { _clockOffset = value - DateTime.Now; }
        }

        private System.IO.Ports.SerialPort _port;
        private int _pending = -1;

        /// <summary>Opens the port and answers requests until the token is cancelled.</summary>
        public void Run(string portPath, CancellationToken token)
        {
            using (_port = new System.IO.Ports.SerialPort(portPath, 57600) { ReadTimeout = 200 })
            {
                _port.Open();
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var request = ReadFrame();
                        if (request != null)
                        {
                            Interlocked.Increment(ref FramesReceived);
                            if (!Silent)
                            {
                                Answer(request);
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (Exception) when (token.IsCancellationRequested)
                    {
                    }
                }
            }
        }

        private int Next()
        {
            if (_pending >= 0)
            {
                var b = _pending;
                _pending = -1;
                return b;
            }
            return _port.ReadByte();
        }

        /// <summary>A data byte: 0x77 before 0xAA is the stuffing of an inner 0xAA.</summary>
        private byte NextData()
        {
            var b = Next();
            if (b == 0x77)
            {
                var c = Next();
                if (c == 0xAA)
                {
                    return 0xAA;
                }
                _pending = c;
            }
            return (byte)b;
        }

        /// <summary>Reads 00 AA id fn len data chk FF AA; gives id, function, data, or null if malformed.</summary>
        private Tuple<byte, byte, byte[]> ReadFrame()
        {
            if (Next() != 0x00 || Next() != 0xAA)
            {
                return null;
            }
            var id = NextData();
            var fn = NextData();
            var length = NextData();
            var data = new byte[length];
            byte sum = (byte)(id + fn + length);
            for (var i = 0; i < length; i++)
            {
                data[i] = NextData();
                sum += data[i];
            }
            var checksum = NextData();
            if (Next() != 0xFF || Next() != 0xAA || checksum != sum || (fn >> 4) != (~fn & 0x0F))
            {
                return null;
            }
            return Tuple.Create(id, (byte)(fn & 0x0F), data);
        }

        /// <summary>Builds a reply: the id echoed, the function in the high nibble of byte 3, 0xAA stuffed.</summary>
        public static byte[] BuildFrame(byte id, byte function, IList<byte> data)
        {
            var raw = new List<byte> { 0xAA, id, (byte)((function << 4) | (~function & 0x0F)), (byte)data.Count };
            raw.AddRange(data);
            byte sum = 0;
            for (var i = 1; i < raw.Count; i++)
            {
                sum += raw[i];
            }
            raw.Add(sum);
            var frame = new List<byte> { 0x00, 0xAA };
            for (var i = 1; i < raw.Count; i++)
            {
                if (raw[i] == 0xAA)
                {
                    frame.Add(0x77);
                }
                frame.Add(raw[i]);
            }
            frame.Add(0xFF);
            frame.Add(0xAA);
            return frame.ToArray();
        }

        private void Reply(byte id, byte function, IList<byte> data)
        {
            var frame = BuildFrame(id, function, data);
            _port.Write(frame, 0, frame.Length);
        }

        private static byte Bcd(int value)
        {
            return (byte)((value / 10 << 4) | (value % 10));
        }

        private bool PasswordMatches(byte[] data)
        {
            return data.Length >= 6 && Encoding.ASCII.GetString(data, 0, 6) == Password;
        }

        private void Answer(Tuple<byte, byte, byte[]> request)
        {
            var id = request.Item1;
            var function = request.Item2;
            var data = request.Item3;
            switch (function)
            {
                case GetInfo:
                    var info = new List<byte>(Encoding.ASCII.GetBytes(Type + Serial + string.Concat(Versions)));
                    var clock = Clock;
                    info.AddRange(new[] { Bcd(clock.Year % 100), Bcd(clock.Month), Bcd(clock.Day), Bcd(clock.Hour), Bcd(clock.Minute), Bcd(clock.Second), Channels });
                    Reply(id, function, info);
                    break;
                case GetEventos:
                    var matches = PasswordMatches(data);
                    if (matches)
                    {
                        foreach (var stored in Events)
                        {
                            Reply(id, function, EventData(stored));
                        }
                    }
                    Reply(id, function, new[] { matches ? Ok : PasswordIncorrecto });
                    break;
                case SetPassword:
                    matches = PasswordMatches(data);
                    if (matches)
                    {
                        Password = Encoding.ASCII.GetString(data, 6, data.Length - 6);
                    }
                    Reply(id, function, new[] { matches ? Ok : PasswordIncorrecto });
                    break;
                case SetFecha:
                    matches = PasswordMatches(data);
                    if (matches)
                    {
                        // yy mm dd day-of-week hh mi ss, as plain numbers.
                        Clock = new DateTime(2000 + data[6], data[7], data[8], data[10], data[11], data[12]);
                    }
                    Reply(id, function, new[] { matches ? Ok : PasswordIncorrecto });
                    break;
                case SetDeviceConfiguration:
                    matches = PasswordMatches(data);
                    if (matches)
                    {
                        Channels = data[6];
                    }
                    Reply(id, function, new[] { matches ? Ok : PasswordIncorrecto });
                    break;
            }
        }

        /// <summary>
        /// 15 bytes: BCD date at 0-5, the code at 9-11 (last pair first; for a tag the middle
        /// byte has its nibbles swapped), (channel - 1) and code type at 14.
        /// </summary>
        private static byte[] EventData(StoredEvent stored)
        {
            var data = new byte[15];
            var date = stored.Fecha;
            new[] { Bcd(date.Year % 100), Bcd(date.Month), Bcd(date.Day), Bcd(date.Hour), Bcd(date.Minute), Bcd(date.Second) }.CopyTo(data, 0);
            var code = stored.Codigo.PadLeft(6, '0');
            var middle = byte.Parse(code.Substring(2, 2), NumberStyles.HexNumber);
            data[9] = byte.Parse(code.Substring(4, 2), NumberStyles.HexNumber);
            data[10] = stored.TipoCodigo == 2 ? (byte)((middle << 4) | (middle >> 4)) : middle;
            data[11] = byte.Parse(code.Substring(0, 2), NumberStyles.HexNumber);
            data[14] = (byte)(((stored.Canal - 1) << 4) | stored.TipoCodigo);
            return data;
        }
    }
}
