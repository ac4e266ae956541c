using System;
using System.Threading.Tasks;


/*
 * El callback se elimina cuando:
    • se ha recibido el número de tramas válidas esperadas.
    • la espera supera CallbackLifetime, en milisegundos, y el número de reintentos es 0.
    • la trama recibida no es válida y no quedan reintentos o ya se había recibido alguna trama.
**/

namespace SerialPort {

    /// <summary>
    /// Called on a thread pool thread, in the order the replies arrived, never on the read thread.
    /// </summary>
    public delegate void FrameReceivedCallback( SendFrame sentFrame, ReceiveFrame receivedFrame );
    public delegate void FrameTimeoutCallback( SendFrame sentFrame );
    public delegate void FrameErrorCallback( SendFrame sentFrame, ReceiveFrame receivedFrame );

    /// <summary>
    /// Clase que contiene las acciones a ejecutar cuando se reciben los datos que se estan esperando
    /// tras enviar una trama, cuando la trama recibida es errónea o cuando la espera expira.
    /// </summary>
    public class Callback {
        /// <summary>
        /// Tick count of the last send or the last valid reply; the timeout is measured from this
        /// value.
        /// </summary>
        public long LastTime { get; set; }
        public int ReceivedFrames { get; set; }
        /// <summary>
        /// -1 never matches ReceivedFrames, so only the timeout ends the wait.
        /// </summary>
        public int ExpectedFrames { get; private set; }
        /// <summary>
        /// Expressed in milliseconds and applied afresh after each send or valid reply.
        /// </summary>
        public int CallbackLifetime { get; private set; }
        /// <summary>
        /// Lowered once by each resend, whether it follows a timeout or an invalid reply.
        /// </summary>
        public int RetryCount { get; internal set; }
        public SendFrame SentFrame { get; private set; }

        private readonly FrameReceivedCallback _receivedCallback;
        private readonly FrameTimeoutCallback _timeoutCallback;
        private readonly FrameErrorCallback _errorCallback;
        private Task _notification = Task.FromResult( 0 );

        public Callback( SendFrame frameSent, FrameReceivedCallback receivedCallback, FrameTimeoutCallback timeoutCallback, FrameErrorCallback errorCallback, int expectedFrames = -1, int callbackLifetime = 5000, int retryCount = 0 ) {
            _receivedCallback = receivedCallback;
            _timeoutCallback = timeoutCallback;
            _errorCallback = errorCallback;
            SentFrame = frameSent;
            LastTime = DateTime.Now.Ticks;
            ExpectedFrames = expectedFrames;
            ReceivedFrames = 0; // Empieza a 0 porque indica la cantidad de tramas que han llegado, no la cuenta atras.
            CallbackLifetime = callbackLifetime;
            RetryCount = retryCount;
        }

        public void NotifyReceivedData( ReceiveFrame receivedFrame ) {
            // Unlike the other two notifications, it has no null check, and Port.Send rejects a
            // null callback when frames are expected.
            _notification = _notification.ContinueWith( t => _receivedCallback( SentFrame, receivedFrame ) );
        }

        public void NotifyTimeout() {
            if( _timeoutCallback != null ) {
                // Asynchronous, so the read loop goes on at once while the caller's code runs on
                // another thread.
                _notification = _notification.ContinueWith( t => _timeoutCallback( SentFrame ) );
            }
        }

        public void NotifyError( ReceiveFrame receivedFrame ) {
            if( _errorCallback != null ) {
                _notification = _notification.ContinueWith( t => _errorCallback( SentFrame, receivedFrame ) );
            }
        }
    }
}
