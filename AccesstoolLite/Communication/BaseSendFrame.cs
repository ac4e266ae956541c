/*
 * Builds an outgoing frame as 0xAA, device address, function byte, data length, data, checksum and
 * 0xAA, then escapes every 0xAA. Derived classes supply the payload through GetDataBytes, where
 * null means no data.
 */
using System.Collections.Generic;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication
{
    public abstract class BaseSendFrame: SendFrame
    {
        private readonly Funciones _funcion;

        protected abstract List<byte> GetDataBytes();

        protected BaseSendFrame(Funciones funcion, long id): 
            base(id)
        {
            _funcion = funcion;
        }

        public override List<byte> ToBytes()
        {
            RawData = new List<byte>();
            RawData.Add(0xAA);                                   // Start Frame
            RawData.Add((byte)Id);                               // DevAddr
            // The low nibble is the function and the high nibble its complement, so function 2
            // gives 0xD2.
            RawData.Add((byte)((((byte)~_funcion)<<4) + (byte)_funcion));  // (negacion de la función << 4) + función
            
            List<byte> dataBytes = GetDataBytes();
            if (dataBytes == null)
            {
                RawData.Add(0);                             // No hay datos a enviar
            }   
            else
            {
                // Convert.ToByte throws OverflowException for more than 255 data bytes.
                RawData.Add(System.Convert.ToByte(dataBytes.Count));
                RawData.AddRange(dataBytes);
            }

            RawData.Add(GetChecksum());
            RawData.Add(0xAA);                                   // End Frame

            List<byte> formattedFrame = GetFormattedFrame();
            return formattedFrame;
        }

        private byte GetChecksum()
        {
            byte checksum = 0;
            // Starts at 1 to skip the start byte, summing address through data modulo 256.
            for (int i = 1; i < RawData.Count; i++)
            {
                checksum += RawData[i];
            }

            return checksum;
        }
        
        private List<byte> GetFormattedFrame()
        {
            // Formateo de la trama
            for (int i = 0; i < RawData.Count; i++)
            {
                // Inserta un formato "falso" en aquellos bytes del frame que son 0xAA o frontera de inicio o fin
                if (RawData[i].Equals((byte)0xAA))
                {
                    // The prefix is 0x00 before the first byte, 0xFF before the last and 0x77
                    // otherwise. The i++ skips the shifted 0xAA, so AA 01 AA 05 AA becomes 00 AA
                    // 01 77 AA 05 FF AA.
                    if (i == 0) RawData.Insert(i, 0x00);
                    else if (i == RawData.Count - 1) RawData.Insert(i, 0xFF);
                    else RawData.Insert(i, 0x77);

                    i++;
                }
            }

            return RawData;
        }
    }
}
