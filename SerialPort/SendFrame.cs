/*
 * Base for outgoing frames: subclasses build the bytes in ToBytes, and the indexer reads from a
 * list cached on first use.
 */
using System.Collections.Generic;

namespace SerialPort {
    /// <summary>
    /// Trama enviada
    /// </summary>
    public abstract class SendFrame : Frame {

        protected SendFrame( long id )
            : base( id ) {
        }

        #region Default methods
        protected List<byte> RawData { get; set; }
        public abstract List<byte> ToBytes();

        override public byte this[int position] {
            get {
                // Once cached, RawData is kept, so later changes to the frame's content do not
                // show through the indexer.
                if( RawData == null ) {
                    RawData = ToBytes();
                }
                return RawData[position];
            }
        }
        #endregion
    }
}
