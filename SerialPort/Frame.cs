namespace SerialPort {
    /// <summary>
    /// Trama que consiste en una cabecera y un cuerpo.
    /// </summary>
    public abstract class Frame {

        /// <summary>
        /// Identificador de la trama.
        /// </summary>
        public long Id { get; private set; }
        /// <summary>
        /// Puerto desde el que se recibió / envió esta trama.
        /// </summary>
        public Port OriginPort { get; set; }

        /// <summary>
        /// Every frame starts without a port; Port.Send and FrameFromBytes set OriginPort once the
        /// frame is sent or built.
        /// </summary>
        protected Frame( long id ) {
            Id = id;
            OriginPort = null;
        }

        /// <summary>
        /// Gives the byte at a position of the raw frame; a position outside the data throws.
        /// </summary>
        public abstract byte this[int position] { get; }

    }
}
