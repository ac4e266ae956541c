/*
 * Builds the data part of a device configuration command. The data is the credentials as ASCII
 * bytes followed by a single byte of enable flags. The constructor only stores the values, and
 * GetDataBytes builds the bytes from them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.SetDeviceConfiguration
{
    public class SetDeviceConfigurationSendFrame : BaseSendFrame
    {
        private readonly string _credenciales;
        private readonly bool _isEmisorCanal1Enabled;
        private readonly bool _isEmisorCanal2Enabled;
        private readonly bool _isEmisorCanal3Enabled;
        private readonly bool _isEmisorCanal4Enabled;
        private readonly bool _isTagCanal1Enabled;

        public SetDeviceConfigurationSendFrame(byte id, string credenciales, bool isEmisorCanal1Enabled, bool isEmisorCanal2Enabled, bool isEmisorCanal3Enabled, bool isEmisorCanal4Enabled, bool isTagCanal1Enabled)
            : base(Funciones.SetDeviceConfiguration, id)
        {
            _credenciales = credenciales;
            _isEmisorCanal1Enabled = isEmisorCanal1Enabled;
            _isEmisorCanal2Enabled = isEmisorCanal2Enabled;
            _isEmisorCanal3Enabled = isEmisorCanal3Enabled;
            _isEmisorCanal4Enabled = isEmisorCanal4Enabled;
            _isTagCanal1Enabled = isTagCanal1Enabled;
        }

        protected override List<byte> GetDataBytes()
        {
            var dataBytes = new List<byte>();

            // The credentials are neither length-checked nor padded, so the flag byte's position
            // depends on how long the string is. Encoding.ASCII turns any non-ASCII character into
            // '?'.
            dataBytes.AddRange(Encoding.ASCII.GetBytes(_credenciales));

            // The bits use the same layout as byte 27 of GetDeviceInfoReceiveFrame. For example,
            // channel 1 and the tag enabled give 1 + 16 = 17 (0x11).
            dataBytes.Add((byte) ((Convert.ToInt32(_isEmisorCanal1Enabled) * 1) + (Convert.ToInt32(_isEmisorCanal2Enabled) * 2) + (Convert.ToInt32(_isEmisorCanal3Enabled) * 4) +
                          (Convert.ToInt32(_isEmisorCanal4Enabled) * 8) + (Convert.ToInt32(_isTagCanal1Enabled) * 16)));

            return dataBytes;
        }
    }
}
