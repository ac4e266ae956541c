/*
 * Serial link at 57600 baud, 8 data bits, no parity and one stop bit. It recognises device frames
 * that open with 0x00 0xAA and close with 0xFF 0xAA, the escaped delimiters that BaseSendFrame
 * writes. Each overridden hook is handed the bytes received so far and decides whether the start
 * looks plausible, whether a frame has begun or ended, and strips the 0x77 escape. Frame ids come
 * from a wrapping byte counter.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using AccesstoolLite.Communication.Generic;
using SerialPort;

namespace AccesstoolLite.Communication
{
    public class AccesstoolPort: SerialPort.SerialPort
    {
        private static int contadorTramas;
        /// <summary>
        /// Pre-incremented by GetNextFrameId, so the first id is 1 and after 255 it wraps to 0.
        /// </summary>
        private byte _currentFrameid;

        public bool IsAnyOperationRunning { get; set; }

        public AccesstoolPort(string name, string comPort)
            : base(name, new AccesstoolFrameFactory(), comPort, 57600, Parity.None, 8, StopBits.One)
        {
            _currentFrameid = 0x00;
        }

        protected override bool ValidByteFrameStart(List<byte> alreadyReceived)
        {
            // Empty input fails, but a partial prefix passes: a lone 0x00 returns true while 0x00
            // 0xAB returns false.
            bool noError = alreadyReceived.Count > 0;

            if (alreadyReceived.Count >= 1)
            {
                if (alreadyReceived[0]!=0x00)
                {
                    noError = false;
                }
            }

            if (alreadyReceived.Count >= 2)
            {
                if (alreadyReceived[1]!=0xAA)
                {
                    noError = false;
                }
            }
            
            return noError;
        }

        protected override bool CheckFrameStart(List<byte> alreadyReceived)
        {
            if (alreadyReceived.Count > 1 && alreadyReceived[0].Equals((byte)0x00))
            {
                return alreadyReceived[1].Equals((byte)0xAA);
            }

            return false;
        }

        protected override bool HasFrameEnded(List<byte> alreadyReceived)
        {
            if (alreadyReceived.Count >= 8)
            {
                if (alreadyReceived[alreadyReceived.Count - 2].Equals((byte)0xFF))
                {
                    if (alreadyReceived[alreadyReceived.Count - 1].Equals((byte)0xAA))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override bool ProcessBuffer(List<byte> alreadyReceived)
        {
            // Deformatear si la trama llegó formateada
            if (alreadyReceived[alreadyReceived.Count - 1].Equals((byte)0xAA))
            {
                // Only the tail is checked: a 0x77 right before a trailing 0xAA is the escape
                // BaseSendFrame inserts, and it is removed.
                if (alreadyReceived[alreadyReceived.Count - 2].Equals((byte)0x77))
                {
                    alreadyReceived.RemoveAt(alreadyReceived.Count - 2);
                }
            }

            // True while there are fewer than 8 bytes, or when byte 4 is at least the count minus
            // 8. For example, with byte 4 = 2, 10 bytes gives true and 11 gives false.
            return alreadyReceived.Count < 8 || alreadyReceived[4] >= alreadyReceived.Count - 8;
        }

        protected override bool IsFrameValid(List<byte> alreadyReceived)
        {
            return true;
        }

        public byte GetNextFrameId()
        {
            return ++_currentFrameid;
        }

        protected override string AutodetectComName()
        {
            return Address;
        }

        private static bool CheckReceivedChecksum(List<byte> frame)
        {
            // Sums indices 2 through Count-4 with byte wraparound and compares the result with
            // index Count-3, skipping the two bytes at each end. With 10 bytes, indices 2..6 are
            // checked against index 7.
            byte checksum = 0x00;
            // Calcular checksum a partir de bytes:
            // Quitando los delimitadores y los bytes de Checksum en sí mismo.
            for (int i = 2; i < frame.Count - 3; i++)
            {
                checksum += frame[i];
            }

            return checksum.Equals(frame[frame.Count - 3]);
        }
    }
}
