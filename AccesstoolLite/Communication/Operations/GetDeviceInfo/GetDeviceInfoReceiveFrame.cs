/*
 * Decodes a device-information reply from fixed byte positions in the raw frame. It reads the
 * device type and serial number as single-byte characters, four two-byte versions, a six-byte date
 * and a byte of enable flags, and stores them in read-only properties. It runs base.FromBytes
 * first, so the header fields are in place before these fields are read.
 */
using System;
using System.Collections.Generic;
using AccesstoolLite.Extensions; 

namespace AccesstoolLite.Communication.Operations.GetDeviceInfo
{
    public class GetDeviceInfoReceiveFrame : BaseReceiveFrame
    {
        public string TipoDevice { get; private set; }
        public string NumeroSerie { get; private set; }
        public Version VersionHardware { get; private set; }
        public Version VersionFirmware { get; private set; }
        public Version VersionBoot { get; private set; }
        public Version VersionSoftware { get; private set; }
        public DateTime Fecha { get; private set; }
        public bool IsEmisorCanal1Enabled { get; private set; }
        public bool IsEmisorCanal2Enabled { get; private set; }
        public bool IsEmisorCanal3Enabled { get; private set; }
        public bool IsEmisorCanal4Enabled { get; private set; }
        public bool IsTagCanal1Enabled { get; private set; }

        public GetDeviceInfoReceiveFrame(long id, List<byte> data) : base(id, data)
        {
        }

        protected override void FromBytes()
        {
            base.FromBytes();

            // Each byte becomes one character, so the device type is always three characters and
            // the serial number always five. Byte 27 is the last one read, so the frame must hold
            // at least 28 bytes.
            TipoDevice = string.Format("{0}{1}{2}", (char) RawData[5], (char) RawData[6], (char) RawData[7]);
            NumeroSerie = string.Format("{0}{1}{2}{3}{4}", (char) RawData[8], (char) RawData[9], (char) RawData[10], (char) RawData[11], (char) RawData[12]);
            VersionHardware = VersionExtensions.CreateVersion(RawData[13], RawData[14]);
            VersionFirmware = VersionExtensions.CreateVersion(RawData[15], RawData[16]);
            VersionBoot = VersionExtensions.CreateVersion(RawData[17], RawData[18]);
            VersionSoftware = VersionExtensions.CreateVersion(RawData[19], RawData[20]);
            Fecha = DateTimeExtensions.CreateDateTime(RawData[21], RawData[22], RawData[23], RawData[24], RawData[25], RawData[26]);
            // Byte 27 is a bit mask with the same layout that SetDeviceConfigurationSendFrame
            // builds. For example, 0x13 turns on the channel 1 and channel 2 emitters and the tag,
            // and leaves channels 3 and 4 off.
            IsEmisorCanal1Enabled = (RawData[27] & 0x01) == 0x01;
            IsEmisorCanal2Enabled = (RawData[27] & 0x02) == 0x02;
            IsEmisorCanal3Enabled = (RawData[27] & 0x04) == 0x04;
            IsEmisorCanal4Enabled = (RawData[27] & 0x08) == 0x08;
            IsTagCanal1Enabled = (RawData[27] & 0x10) == 0x10;
        }

        /// <summary>
        /// Always returns true, so no field value is ever rejected here.
        /// </summary>
        protected override bool Validate()
        {
            return true;
        }
    }
}
