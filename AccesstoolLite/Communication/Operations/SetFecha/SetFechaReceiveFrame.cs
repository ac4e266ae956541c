/*
 * Reads the device's answer to a set-date command. Byte 5 holds the result code, and any value
 * that ErrorCode does not define becomes ResultCodeNotRecognized.
 */
using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.SetFecha
{
    public class SetFechaReceiveFrame : BaseReceiveFrame
    {
        public SetFechaReceiveFrame(long id, List<byte> data) : base(id, data)
        {
        }

        protected override void FromBytes()
        {
            base.FromBytes();

            // When the code is NoError, the value set by base.FromBytes is left untouched.
            if (RawData[5] != (byte) ErrorCode.NoError)
            {
                ErrorCode = Enum.IsDefined(typeof (ErrorCode), RawData[5]) ? (ErrorCode) RawData[5] : ErrorCode.ResultCodeNotRecognized;
            }
        }

        protected override bool Validate()
        {
            return true;
        }
    }
}
