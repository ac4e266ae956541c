using System.Collections.Generic;
using System.Text;
using AccesstoolLite.Communication.Generic;

namespace AccesstoolLite.Communication.Operations.GetEventos
{
    public class GetEventosSendFrame : BaseSendFrame
    {
        private readonly string _password;

        public GetEventosSendFrame(byte id, string password)
            : base(Funciones.GetEventos, id)
        {
            _password = password;
        }

        /// <summary>
        /// The password is sent as ASCII bytes, like the credentials of the other send frames.
        /// </summary>
        protected override List<byte> GetDataBytes()
        {
            return new List<byte>(Encoding.ASCII.GetBytes(_password));
        }
    }
}
