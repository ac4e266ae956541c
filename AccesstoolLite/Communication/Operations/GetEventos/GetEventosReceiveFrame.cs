/*
 * Parses one frame of the event download. A frame with byte 4 set to 1 marks the end of the
 * download, and its byte 5 holds the device's result code. Any other frame holds one event record.
 * Its date and time are stored as BCD bytes, the channel and code type are packed into the two
 * halves of one byte, and the code is built from three bytes. Validate accepts end frames as they
 * are and checks the BCD date fields of record frames. Record fields are filled only when the
 * frame is valid.
 */
using System;
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.GetEventos
{
    public class GetEventosReceiveFrame : BaseReceiveFrame
    {
        public bool OperationHasEnded { get; private set; }
        public bool AccesoConcedido { get; private set; }
        public DateTime Fecha { get; private set; }
        public int Canal { get; private set; }
        public byte TipoCodigo { get; private set; }
        public string Codigo { get; private set; }

        public GetEventosReceiveFrame(long id, List<byte> data)
            : base(id, data)
        {
        }

        protected override void FromBytes()
        {
            base.FromBytes();

            // An unknown result code becomes ResultCodeNotRecognized, so ErrorCode always holds a
            // defined value.
            if (RawData[4] == 1)
            {
                OperationHasEnded = true;
                if (RawData[5] != (byte) ErrorCode.NoError)
                {
                    ErrorCode = Enum.IsDefined(typeof (ErrorCode), RawData[5]) ? (ErrorCode) RawData[5] : ErrorCode.ResultCodeNotRecognized;
                }
            }
            else if (IsValid)
            {
                AccesoConcedido = true;
                // Each BCD byte is printed in hex and read back as a decimal number, so 0x24 gives
                // 24. The year is the current year with its last two digits set to zero, plus that
                // number.
                Fecha = new DateTime(
                    DateTime.Now.Year/100*100 + Convert.ToInt32(RawData[5].ToString("X")),
                    Convert.ToInt32(RawData[6].ToString("X")),
                    Convert.ToInt32(RawData[7].ToString("X")),
                    Convert.ToInt32(RawData[8].ToString("X")),
                    Convert.ToInt32(RawData[9].ToString("X")),
                    Convert.ToInt32(RawData[10].ToString("X")));
                // The high nibble is the channel, counted from zero, and the low nibble is the
                // code type. For example, 0x21 gives channel 3 and code type 1.
                Canal = (RawData[19] >> 4) + 1;
                TipoCodigo = (byte) (RawData[19] & 0x0F);
                // The bytes are written in the order 16, 15, 14. With 0x12, 0x34 and 0x56 the code
                // is "563412". When the code type is 2, the two nibbles of byte 15 are swapped,
                // giving "564312".
                Codigo = String.Format("{2}{1}{0}", RawData[14].ToString("X2"), TipoCodigo == 2 ? (((byte) ((RawData[15] << 4) | (RawData[15] >> 4))).ToString("X2")) : RawData[15].ToString("X2"), RawData[16].ToString("X2"));
            }
        }

        protected override bool Validate()
        {
            if (RawData[4] == 1)
                return true;

            // This rejects any byte whose hex form contains a letter. For example, 0x1A gives "1A"
            // and fails, while 0x05 gives "5" and passes.
            if (!IsNumeric(RawData[5]) || !IsNumeric(RawData[6]) || !IsNumeric(RawData[7]) || !IsNumeric(RawData[8]) || !IsNumeric(RawData[9]) || !IsNumeric(RawData[10]))
                return false;

            // Bounds on each BCD field; day and month combinations are not checked, so an
            // impossible date such as 31 April can still pass.
            if (RawData[5] > 0x99 || RawData[6] == 0 || RawData[6] > 0x12 || RawData[7] == 0 || RawData[7] > 0x31 || RawData[8] > 0x23 || RawData[9] > 0x59 || RawData[10] > 0x59)
                return false;

            return true;
        }

        /// <summary>
        /// True only when both nibbles are digits from 0 to 9, which makes the byte a valid BCD
        /// value.
        /// </summary>
        private static bool IsNumeric(byte hexByte)
        {
            int value;
            return int.TryParse(hexByte.ToString("X"), out value);
        }
    }
}
