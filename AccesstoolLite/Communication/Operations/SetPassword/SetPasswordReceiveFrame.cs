using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;

namespace AccesstoolLite.Communication.Operations.SetPassword
{
    /// <summary>
    /// A nonzero byte 5 sets ErrorCode, and values not defined in ErrorCode become
    /// ResultCodeNotRecognized. A zero byte leaves ErrorCode as base.FromBytes set it.
    /// </summary>
    public class SetPasswordReceiveFrame : BaseReceiveFrame
    {
        public SetPasswordReceiveFrame(long id, List<byte> data)
            : base(id, data)
        { }

        protected override void FromBytes()
        {
            base.FromBytes();

            if (RawData[5] != 0)
            {
                // Para que no de problemas con Enums inexistentes
                ErrorCode = Enum.IsDefined(typeof(ErrorCode), RawData[5]) ? (ErrorCode)RawData[5] : ErrorCode.ResultCodeNotRecognized;
            }
        }

        protected override bool Validate()
        {
            return true;
        }
    }
}
