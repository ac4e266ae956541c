/*
 * Runs one password change on a device. Run sends a single frame carrying the current and new
 * passwords, and exactly one of three callbacks then reports the outcome. Failures are logged, and
 * every outcome is posted to the communication event manager under this operation's event context.
 * Success is posted as a message wrapping the received frame. Failures are posted as an exception
 * message tied to the port that sent the frame. Listeners tell the outcomes apart only by the
 * event names declared here.
 */
using System;
using System.Text;
using AccesstoolLite.Communication.Messages;
using EventManager;
using Logger;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.SetPassword
{
    public class SetPasswordOperation : BaseOperation
    {
        #region Constants

        /// <summary>
        /// Listeners match these strings, so renaming one silently disconnects whoever subscribes
        /// to it.
        /// </summary>
        public const string EVENT_CONTEXT_NAME = "SetPasswordOperacion";
        public const string EVENT_OK = "SetPasswordOperacionOk";
        public const string EVENT_TIMEOUT = "SetPasswordOperacionTimeout";
        public const string EVENT_ERROR = "SetPasswordOperacionError";

        #endregion

        #region Fields

        private readonly AccesstoolPort _port;
        private readonly byte[] _passwordActual;
        private readonly byte[] _passwordNuevo;

        #endregion
        
        #region Constructor

        public SetPasswordOperation(AccesstoolPort port, string passwordActual, string passwordNuevo)
            : base(EVENT_CONTEXT_NAME)
        {
            _port = port;
            // Short passwords are left-padded with '0' to six characters, so "123" becomes
            // "000123" as six ASCII bytes. Longer strings are not trimmed, and a null string
            // throws.
            _passwordActual = Encoding.ASCII.GetBytes(passwordActual.PadLeft(6, '0'));
            _passwordNuevo = Encoding.ASCII.GetBytes(passwordNuevo.PadLeft(6, '0'));
        }

        /// <summary>
        /// This overload stores the arrays as given, with no padding or length check.
        /// </summary>
        public SetPasswordOperation(AccesstoolPort port, byte[] passwordActual, byte[] passwordNuevo)
            : base(EVENT_CONTEXT_NAME)
        {
            _port = port;
            _passwordActual = passwordActual;
            _passwordNuevo = passwordNuevo;
        }

        #endregion

        #region Methods

        protected override void Run()
        {
            // The send expects exactly one reply frame, with a timeout value of 1000 and one
            // retry. The frame id is taken from the port for each send.
            _port.Send(new SetPasswordSendFrame(_port.GetNextFrameId(), _passwordActual, _passwordNuevo),
                       FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack,
                       expectedFrames: 1, timeout: 1000, retryCount: 1);
        }

        #region Callbacks

        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            // The received frame is cast to BaseReceiveFrame to read its error code, so a frame of
            // any other type throws InvalidCastException.
            var code = ((BaseReceiveFrame) receivedFrame).ErrorCode;

            switch (code)
            {
                case Generic.ErrorCode.NoError:
                    ComunicationEventManager.Instance.PostMessage(
                        new FrameMessage<SetPasswordReceiveFrame>(EVENT_OK, (SetPasswordReceiveFrame) receivedFrame));
                    break;
                default:
                    // An incorrect-password code gets its own message. Any other code is reported
                    // as a general communication error, and both are posted as EVENT_ERROR.
                    var ex = code == Generic.ErrorCode.PasswordIncorrecto
                                 ? new Exception("La Contraseña introducida no es correcta.")
                                 : new Exception("Error de comunicación con el Dispositivo.");

                    ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error,
                        string.Format("Excepción Received Frame en {0}", Name), ex));

                    ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR,
                        ex, sentFrame.OriginPort));
                    break;
            }
        }

        private void FrameTimeoutCallback(SendFrame sentFrame)
        {
            var ex = new TimeoutException("El Dispositivo no contestó a tiempo al último comando.");

            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error,
                string.Format("Excepción Timeout en {0}", Name), ex));

            ComunicationEventManager.Instance.PostMessage(
                new CommunicationExceptionMessage(EVENT_TIMEOUT, ex, sentFrame.OriginPort));
        }

        private void FrameErrorCallBack(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            // A malformed reply uses the same EVENT_ERROR name as device error codes, so listeners
            // can tell them apart only by the exception message.
            var ex = new Exception("El formato de la trama recibida no es correcto.");

            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error,
                string.Format("Excepción Error Frame en {0}", Name), ex));

            ComunicationEventManager.Instance.PostMessage(
                new CommunicationExceptionMessage(EVENT_ERROR, ex, sentFrame.OriginPort));
        }

        #endregion

        #endregion
    }
}
