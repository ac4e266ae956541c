// Stand-in for the host program that loads the measurement-archive plug-ins: its instrument
// interfaces and the 570 instrument driver base. The instrument behind the driver is a device
// and is not rebuilt: RPC answers from an EEPROM held in memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Common.Logging;
using Obbera.Base;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces;

namespace Obbera.BusinessObjects.Instrument.Interfaces
{
    public interface IDeviceDescription
    {
    }

    /// <summary>The storage of a connected instrument.</summary>
    public interface IDeviceStorage
    {
        void CopyNodeToPc(IArchiveNode node, IObberaArchiveTreeDescription pcTreeDescription, string path, IDeviceDescription deviceDescription);
    }

    public interface IBeforePasteEventArgs
    {
    }

    public interface IObberaArchiveNodePasteHandler
    {
        void CopyNodeToPc(IArchiveNode nodeToBePasted, IObberaArchiveTreeDescription pcTreeDescription, int measurementCounterPc, string databaseDataFolder, object deviceStorageObject, object deviceDescriptionObject);
        void PasteArchiveNode(IObberaArchiveTreeDescription pcTreeDescription, IBeforePasteEventArgs e);
    }

    /// <summary>Names the program and the kind of node a paste handler serves.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ObberaArchiveNodePasteHandlerAttribute : Attribute
    {
        public ProgramType ProgramType { get; private set; }
        public NodeType NodeType { get; private set; }

        public ObberaArchiveNodePasteHandlerAttribute(ProgramType programType, NodeType nodeType)
        {
            ProgramType = programType;
            NodeType = nodeType;
        }
    }
}

namespace Obbera.Instrument.Obbera570
{
    public enum DeviceError
    {
        NotConnected, CouldNotReadRefrigerantList, IncorrectFileFormat
    }

    public enum EEPOffset : ushort
    {
        Standard = 0
    }

    public enum ProcID570
    {
        ReadEep, WriteEep
    }

    public class DeviceException : Exception
    {
        public DeviceError Error { get; private set; }

        public DeviceException(DeviceError error)
            : base("Device error: " + error)
        {
            Error = error;
        }
    }

    public static class Codepage
    {
        public static string CP437ToString(byte[] bytes)
        {
            var text = new StringBuilder();
            foreach (var b in bytes)
            {
                // The printable ASCII part of code page 437; a zero ends the text.
                if (b == 0)
                {
                    break;
                }
                text.Append(b >= 0x20 && b < 0x7F ? (char)b : '?');
            }
            return text.ToString();
        }
    }

    /// <summary>Writes the blocks of an instrument memory image.</summary>
    public static class IdManager
    {
        /// <summary>A header alone: the id, then a zero length (4 bytes, little-endian).</summary>
        public static byte[] WriteIdManagerHeader(int id)
        {
            return new[] { (byte)id, (byte)(id >> 8), (byte)0, (byte)0 };
        }

        /// <summary>A block: the id and the length of the data (2 bytes each), the data, then its CRC-16.</summary>
        public static byte[] WriteIdManagerCRCHeader(ushort id, byte[] data)
        {
            var block = new List<byte> { (byte)id, (byte)(id >> 8), (byte)data.Length, (byte)(data.Length >> 8) };
            block.AddRange(data);
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            block.Add((byte)crc);
            block.Add((byte)(crc >> 8));
            return block.ToArray();
        }

        /// <summary>The bytes of a value type as it lies in memory.</summary>
        public static byte[] StructureToByteArray(object structure)
        {
            var size = Marshal.SizeOf(structure);
            var bytes = new byte[size];
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }
    }

    public class Transactor
    {
        public int InitialTimeout { get; set; }
    }

    public class ObberaProtokoll
    {
        public Transactor Transactor { get; private set; }

        public ObberaProtokoll()
        {
            Transactor = new Transactor { InitialTimeout = 1000 };
        }
    }

    /// <summary>
    /// The 570 instrument driver base. The instrument is a device and is not rebuilt: RPC answers
    /// from an EEPROM held in memory (ReadEep: a 4-byte zero status, then the stored bytes of the
    /// id asked for; WriteEep: stores them and answers a zero status).
    /// </summary>
    public class Obbera570
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(Obbera570));
        protected readonly object lockObj = new object();
        protected bool _isConnected;
        protected readonly ObberaProtokoll _obberaProtokoll = new ObberaProtokoll();
        private readonly Dictionary<ushort, byte[]> _eeprom = new Dictionary<ushort, byte[]>();

        /// <summary>The host connects the driver before any call.</summary>
        public void Connect()
        {
            _isConnected = true;
        }

        protected void ThrowError(DeviceError error)
        {
            throw new DeviceException(error);
        }

        protected byte[] RPC(ProcID570 procedure, byte[] data)
        {
            var id = BitConverter.ToUInt16(data, 4);
            var length = BitConverter.ToUInt16(data, 6);
            if (procedure == ProcID570.WriteEep)
            {
                var stored = new byte[length];
                Array.Copy(data, 8, stored, 0, length);
                _eeprom[id] = stored;
                return new byte[4];
            }
            var reply = new byte[4 + length];
            byte[] value;
            if (_eeprom.TryGetValue(id, out value))
            {
                Array.Copy(value, 0, reply, 4, Math.Min(length, value.Length));
            }
            return reply;
        }

        protected void SynchronizeRAM()
        {
        }

        protected bool IsAmmoniakAllowed()
        {
            return false;
        }

        protected bool IsH2OUsed()
        {
            return false;
        }
    }
}
