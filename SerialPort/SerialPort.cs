using System;
using System.IO.Ports;

namespace SerialPort {
    public abstract class SerialPort : Port {
        /// <summary>
        /// Every open, close, read and write locks on this object, so sends from other threads
        /// never overlap a read.
        /// </summary>
        protected System.IO.Ports.SerialPort _port;
        /// <summary>
        /// Obtiene el COM a donde está conectado el dispositivo.
        /// </summary>
        protected abstract string AutodetectComName();

        /// <summary>
        /// Instantiates a new port using automatic recognition of serial COM ports
        /// </summary>
        /// <param name="name"></param>
        /// <param name="serialFrameFactory"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        /// <exception cref="Exception"></exception>
        protected SerialPort( string name, IFrameFactory serialFrameFactory, int baudRate = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One ) :
            base( string.Empty, name, serialFrameFactory ) {
            // Called from the base constructor, so a subclass override runs before its own fields
            // are set.
            var comPort = AutodetectComName();
            // Address is filled in only after detection, because the base constructor gets an
            // empty string.
            Address = comPort;
            _port = new System.IO.Ports.SerialPort( comPort, baudRate, parity, dataBits, stopBits );
        }

        /// <summary>
        /// Instantiates a new port using a serial COM port
        /// </summary>
        /// <param name="name"></param>
        /// <param name="comPort"></param>
        /// <param name="serialFrameFactory"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        /// <exception cref="Exception"></exception>
        protected SerialPort( string name, IFrameFactory serialFrameFactory, string comPort, int baudRate = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One ) :
            base( comPort, name, serialFrameFactory ) {
            _port = new System.IO.Ports.SerialPort( comPort, baudRate, parity, dataBits, stopBits );
        }

        protected override void OpenPort() {
            lock( _port ) {
                // Calling Open again on a port that is already open has no effect here.
                if( !_port.IsOpen ) {
                    _port.Open();
                }
            }
        }

        protected override void ClosePort() {
            lock( _port ) {
                if( _port.IsOpen ) {
                    _port.Close();
                }
            }
        }

        protected override byte[] ReadFromPort() {
            byte[] buffer = null;

            lock( _port ) {
                // Reads only what is already buffered, so the call never waits for data.
                if( _port.IsOpen && _port.BytesToRead > 0 ) {
                    // BytesToRead is read once more here; the Read call fills at most this length.
                    buffer = new byte[_port.BytesToRead];
                    _port.Read( buffer, 0, buffer.Length );
                }
            }

            return buffer;
        }

        protected override void SendData( SendFrame data ) {
            var byteBuffer = data.ToBytes();
            lock( _port ) {
                // If the port is closed the frame is dropped without error, and a retry or timeout
                // still follows.
                if( _port.IsOpen ) {
                    _port.Write( byteBuffer.ToArray(), 0, byteBuffer.Count );
                }
            }
        }
    }
}
