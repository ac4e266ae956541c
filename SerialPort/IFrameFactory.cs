using System.Collections.Generic;

namespace SerialPort {
    /// <summary>
    /// Interfaz de una factoria de tramas de recepcion
    /// </summary>
    public interface IFrameFactory {
        /// <summary>
        /// Construye una trama de recepción a partir de los bytes recibidos por comunicaciones y el puerto de origen.
        /// </summary>
        /// <param name="bytes">bytes recibidos por comunicaciones</param>
        /// <param name="originPort">puerto de origen</param>
        /// <returns>trama de recepción construida</returns>
        ReceiveFrame CreateFrame( List<byte> bytes, Port originPort );
    }
}
