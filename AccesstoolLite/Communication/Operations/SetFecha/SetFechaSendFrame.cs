/*
 * Builds the data section of a SetFecha frame: the credential string as ASCII bytes, followed by
 * the date bytes from GetDateBytesWithoutCompression. The frame id and function code are handled
 * by BaseSendFrame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Extensions;

namespace AccesstoolLite.Communication.Operations.SetFecha
{
    public class SetFechaSendFrame : BaseSendFrame
    {
        private readonly string _credenciales;
        private readonly DateTime _fecha;
        
        public SetFechaSendFrame(byte id, string credenciales, DateTime fecha) : 
            base(Funciones.SetFecha, id)
        {
            this._credenciales = credenciales;
            this._fecha = fecha;
        }

        protected override List<byte> GetDataBytes()
        {
            var bytes = new List<byte>();
            
            // Credentials are not padded here, so the byte count equals the string length;
            // Encoding.ASCII turns any non-ASCII character into '?'.
            bytes.AddRange(Encoding.ASCII.GetBytes(this._credenciales));
            bytes.AddRange(this._fecha.GetDateBytesWithoutCompression());
            
            return bytes;
        }
    }
}
