/*
 * Builds the SetPassword request. Its data section is the current password bytes immediately
 * followed by the new password bytes, with no separator or length prefix between them.
 */
using System.Collections.Generic;
using System.Text;
using AccesstoolLite.Communication.Generic;

namespace AccesstoolLite.Communication.Operations.SetPassword
{
    public class SetPasswordSendFrame : BaseSendFrame
    {
        private readonly byte[] _passwordActual;
        private readonly byte[] _passwordNuevo;

        public SetPasswordSendFrame(byte id, string passwordActual, string passwordNuevo)
            : base(Funciones.SetPassword, id)
        {
            // Each character becomes one ASCII byte, and characters outside ASCII are encoded as
            // '?'.
            _passwordActual = Encoding.ASCII.GetBytes(passwordActual);
            _passwordNuevo = Encoding.ASCII.GetBytes(passwordNuevo);
        }

        public SetPasswordSendFrame(byte id, byte[] passwordActual, byte[] passwordNuevo)
            : base(Funciones.SetPassword, id)
        {
            // The arrays are stored as given, not copied, so later changes by the caller show up
            // in the frame.
            _passwordActual = passwordActual;
            _passwordNuevo = passwordNuevo;
        }

        protected override List<byte> GetDataBytes()
        {
            var data = new List<byte>();
            data.AddRange(_passwordActual);
            data.AddRange(_passwordNuevo);
            return data;
        }
    }
}
