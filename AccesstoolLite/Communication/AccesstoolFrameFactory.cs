/*
 * Builds the typed receive frame that matches the function code carried in a raw received byte
 * list. The byte at index 2 and the port the bytes came from are passed unchanged to the generic
 * FrameFromBytes factory.
 */
using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Communication.Operations.GetDeviceInfo;
using AccesstoolLite.Communication.Operations.GetEventos;
using AccesstoolLite.Communication.Operations.SetDeviceConfiguration;
using AccesstoolLite.Communication.Operations.SetFecha;
using AccesstoolLite.Communication.Operations.SetPassword;
using SerialPort;

namespace AccesstoolLite.Communication
{
    internal class AccesstoolFrameFactory : IFrameFactory
    {
        #region Methods

        public ReceiveFrame CreateFrame(List<byte> bytes, Port originPort)
        {
            // The function code sits in the high four bits of byte 3, and integer division by 16
            // drops the low four bits, so 0x35 (53) gives 3. The list must hold at least four
            // bytes or the indexing throws.
            var funcion = (Funciones)(bytes[3] / 16);

            switch (funcion)
            {
                case Funciones.GetInfo:
                    return ReceiveFrame.FrameFromBytes<GetDeviceInfoReceiveFrame>(bytes[2], bytes, originPort);

                case Funciones.SetPassword:
                    return ReceiveFrame.FrameFromBytes<SetPasswordReceiveFrame>(bytes[2], bytes, originPort);

                case Funciones.SetFecha:
                    return ReceiveFrame.FrameFromBytes<SetFechaReceiveFrame>(bytes[2], bytes, originPort);

                case Funciones.GetEventos:
                    return ReceiveFrame.FrameFromBytes<GetEventosReceiveFrame>(bytes[2], bytes, originPort);

                case Funciones.SetDeviceConfiguration:
                    return ReceiveFrame.FrameFromBytes<SetDeviceConfigurationReceiveFrame>(bytes[2], bytes, originPort);

                default:
                    // Any code without a case here throws instead of returning null, including a
                    // high nibble that matches no enum member.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
