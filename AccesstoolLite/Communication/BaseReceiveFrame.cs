/*
 * Base for received frames. FromBytes resets ErrorCode to NoError and takes the function from the
 * high nibble of RawData[3], so 0x5A gives function 5.
 */
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication
{
    public abstract class BaseReceiveFrame: ReceiveFrame
    {
        public Funciones Funcion { get; private set; }
        public ErrorCode ErrorCode { get; protected set; }

        protected BaseReceiveFrame(long id, List<byte> data)
            : base(id, data)
        {
        }

        protected override void FromBytes()
        {
            ErrorCode = ErrorCode.NoError;
            Funcion = (Funciones)(RawData[3] / 16);
        }
    }
}
