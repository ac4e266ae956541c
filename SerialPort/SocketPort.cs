/*
 * Runs the Port contract over a socket. Open connects to the stored host and port, the base read
 * loop polls ReadFromPort, and SendData writes each frame's bytes. Every socket call happens under
 * a lock on the socket, so the read thread and senders take turns.
 */
using System;
using System.Linq;
using System.Net.Sockets;

namespace SerialPort {
    public abstract class SocketPort : Port {
        protected Socket _socket;
        protected string _host;
        protected int _port;
        /// <summary>
        /// Address is host and port joined with no separator. For example, "localhost" and 8080
        /// give "localhost8080", which PortManager lookups must match.
        /// </summary>
        protected SocketPort( string name, string host, int port, IFrameFactory serialFrameFactory, AddressFamily addressFamily = AddressFamily.InterNetwork,  SocketType socketType = SocketType.Stream, ProtocolType protocolType = ProtocolType.Tcp ) : 
            base(host+port, name, serialFrameFactory) {
            _socket = new Socket( addressFamily, socketType, protocolType);
            _host = host;
            _port = port;
        }

        protected override void OpenPort() {
            lock (_socket) {
                // Blocks the caller until it succeeds or throws. A socket that Close disconnected
                // can only be connected again through BeginConnect.
                _socket.EndConnect(_socket.BeginConnect(_host, _port, null, null));
            }
        }

        protected override void ClosePort() {
            lock (_socket) {
                if (_socket.Connected) {
                    // Passing true keeps the socket reusable, so a later Open can connect it
                    // again.
                    _socket.Disconnect( true );
                }
            }
        }

        protected override byte[] ReadFromPort() {
            byte[] buffer = null;
            lock( _socket ) {
                if( _socket.Connected && _socket.Available > 0 ) {
                    buffer = new byte[_socket.Available];
                    // Receive can return fewer bytes than Available reported. Resizing to that
                    // count keeps trailing zeros out of the frame buffer.
                    Array.Resize( ref buffer, _socket.Receive( buffer, buffer.Length, SocketFlags.None ) );
                }
            }
            return buffer;
        }

        protected override void SendData(SendFrame data) {
            var bytes = data.ToBytes();
            lock (_socket) {
                // Unlike reading, this is not gated on Connected, so Socket.Send fails on an
                // unconnected socket.
                _socket.Send( bytes.ToArray( ));
            }
        }
    }
}
