using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;

namespace AccesstoolLite.Communication.Operations.SetDeviceConfiguration
{
    public class SetDeviceConfigurationReceiveFrame : BaseReceiveFrame
    {
        public SetDeviceConfigurationReceiveFrame(long id, List<byte> data)
            : base(id, data)
        { }

        protected override void FromBytes()
        {
            base.FromBytes();

            // A nonzero byte 5 sets ErrorCode, and values not defined in ErrorCode become
            // ResultCodeNotRecognized. A zero byte leaves ErrorCode as base.FromBytes set it.
            if (RawData[5] != 0)
            {
                // Para que no de problemas con Enums inexistentes
                ErrorCode = Enum.IsDefined(typeof (ErrorCode), RawData[5]) ? (ErrorCode)RawData[5] : ErrorCode.ResultCodeNotRecognized;
            }
        }

		protected override bool Validate()
		{
			return true;
		}
    }
}
