/*
 * Device info request: it sends the GetInfo function with no payload, so the frame carries a zero
 * length byte.
 */
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;

namespace AccesstoolLite.Communication.Operations.GetDeviceInfo
{
    public class GetDeviceInfoSendFrame: BaseSendFrame
    {
        public GetDeviceInfoSendFrame(byte id):
            base(Funciones.GetInfo, id)
        {
        }

        protected override List<byte> GetDataBytes()
        {
            return null;
        }
    }
}
