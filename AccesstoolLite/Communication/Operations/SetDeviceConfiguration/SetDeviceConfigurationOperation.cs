/*
 * Sends one configuration frame to a device and turns the outcome into a posted event. Run gives
 * the port a frame built from the padded credentials and the five channel flags, together with
 * three callbacks through which the port reports the result. Each callback posts to
 * ComunicationEventManager.Instance: EVENT_OK carries the received frame, while EVENT_TIMEOUT and
 * EVENT_ERROR carry an exception and the port the frame was sent from. The failure callbacks also
 * log through the default logger before posting.
 */
using System;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Communication.Messages;
using EventManager;
using Logger;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.SetDeviceConfiguration
{
    public class SetDeviceConfigurationOperation : BaseOperation
    {
        public const string EVENT_CONTEXT_NAME = "ConfigureDeviceOperation";

        public const string EVENT_OK = "ConfigureDeviceOperationOk";
        public const string EVENT_TIMEOUT = "ConfigureDeviceOperationTimeout";
        public const string EVENT_ERROR = "ConfigureDeviceOperationError";

        private readonly AccesstoolPort _port;
        private readonly string _credenciales;

        private readonly bool _isEmisorCanal1Enabled;
        private readonly bool _isEmisorCanal2Enabled;
        private readonly bool _isEmisorCanal3Enabled;
        private readonly bool _isEmisorCanal4Enabled;
        private readonly bool _isTagCanal1Enabled;

        public SetDeviceConfigurationOperation(AccesstoolPort port, string credenciales, bool isEmisorCanal1Enabled, bool isEmisorCanal2Enabled, bool isEmisorCanal3Enabled, bool isEmisorCanal4Enabled, bool isTagCanal1Enabled)
            : base(EVENT_CONTEXT_NAME)
        {
            this._port = port;
            // Left-pads with zeros to six characters, so "123" becomes "000123"; a string of six
            // or more characters is kept as it is, and a null argument throws here.
            this._credenciales = credenciales.PadLeft(6, '0');
            this._isEmisorCanal1Enabled = isEmisorCanal1Enabled;
            this._isEmisorCanal2Enabled = isEmisorCanal2Enabled;
            this._isEmisorCanal3Enabled = isEmisorCanal3Enabled;
            this._isEmisorCanal4Enabled = isEmisorCanal4Enabled;
            this._isTagCanal1Enabled = isTagCanal1Enabled;
        }

        /// <summary>
        /// The frame is built at send time, with its id taken from the port on each Run.
        /// </summary>
        protected override void Run()
        {
            // Send Frame through port
            this._port.Send(new SetDeviceConfigurationSendFrame(this._port.GetNextFrameId(), this._credenciales, this._isEmisorCanal1Enabled, this._isEmisorCanal2Enabled, this._isEmisorCanal3Enabled, this._isEmisorCanal4Enabled, this._isTagCanal1Enabled), FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack, 1, 1000, 3);
        }

        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            // ErrorCode was filled in by the receive frame's FromBytes; the cast throws if the
            // port hands over a frame that does not derive from BaseReceiveFrame.
            var errorCode = ((BaseReceiveFrame)receivedFrame).ErrorCode;

            // Frame correcta enviada al puerto
            if (errorCode == Generic.ErrorCode.NoError)
            {
                // Notificar que la operación terminó correctamente
                ComunicationEventManager.Instance.PostMessage(new FrameMessage<SetDeviceConfigurationReceiveFrame>(EVENT_OK, (SetDeviceConfigurationReceiveFrame)receivedFrame));
                // Returning here keeps a successful reply from also reaching the error path below.
                return;
            }

            Exception exception;

            // Only a wrong password gets its own text. Every other nonzero code, including
            // ResultCodeNotRecognized for unknown values, gets the generic communication error.
            switch(errorCode)
            {
                // Error codes from the device's reply share EVENT_ERROR with malformed frames, so
                // subscribers can only tell them apart by the exception message.
                case Generic.ErrorCode.PasswordIncorrecto:
                    exception = new Exception("La Contraseña introducida no es correcta.");
                    break;
                default:
                    exception = new Exception("Error de comunicación con el Dispositivo.");
                    break;
            }

            // Name comes from BaseOperation and identifies which operation failed in the log line.
            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Received Frame en {0}", Name), exception));

            // Notificar que la operación terminó con error de Received
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, exception, sentFrame.OriginPort));
        }

        /// <summary>
        /// Posts under its own topic, EVENT_TIMEOUT, so listeners can tell a missing reply apart
        /// from a device error.
        /// </summary>
        private void FrameTimeoutCallback(SendFrame sentFrame)
        {
            var exception = new TimeoutException("El Dispositivo no contestó a tiempo al último comando.");

            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Timeout en {0}", Name), exception));

            // Notificar que la operación terminó con timeout
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_TIMEOUT, exception, sentFrame.OriginPort));
        }

        /// <summary>
        /// Covers a reply the port could not accept as a valid frame; it is posted under the same
        /// EVENT_ERROR topic as device error codes.
        /// </summary>
        private void FrameErrorCallBack(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            var exception = new Exception("El formato de la trama recibida no es correcto.");

            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Error Frame en {0}", Name), exception));

            // Notificar que la operación terminó con error de Frame
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, exception, sentFrame.OriginPort));
        }
    }
}
