/*
 * Wraps the bytes of a received frame and computes its validity once when it is built.
 * FrameFromBytes creates the concrete subtype by reflection, sets its origin port, runs Validate
 * and then FromBytes, so a subclass parses its fields after IsValid is already set.
 */
using System;
using System.Collections.Generic;

namespace SerialPort {
    /// <summary>
    /// Trama recibida
    /// </summary>
    public abstract class ReceiveFrame : Frame {
        public ReceiveFrame( long id ) : base( id ) { IsValid = false; RawData = null; }
        public ReceiveFrame( long id, List<byte> data ) : base( id ) { IsValid = false; RawData = data; }

        override public byte this[int position] {
            get {
                // With the id-only constructor RawData is null, so indexing throws.
                return RawData[position];
            }
        }
        public bool IsValid { get; private set; }
        public List<byte> RawData { get; protected set; }

        /// <summary>
        /// Construye la trama recibida a partir de los datos en bytes.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="originPort"></param>
        public static T FrameFromBytes<T>(long id, List<byte> data, Port originPort) where T : ReceiveFrame {
            // T needs a public constructor taking a long and a List<byte>, or CreateInstance
            // throws.
            var receiveFrame = ( ReceiveFrame )Activator.CreateInstance( typeof( T ), new object[] { id, data } );
            receiveFrame.OriginPort = originPort;
            // Validate runs before FromBytes, so it must check RawData rather than parsed fields.
            receiveFrame.IsValid = receiveFrame.Validate();
            receiveFrame.FromBytes();
            return ( T )receiveFrame;
        }

        protected abstract void FromBytes();
        protected abstract bool Validate();
    }
}
