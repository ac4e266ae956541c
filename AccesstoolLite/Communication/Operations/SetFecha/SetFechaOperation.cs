/*
 * Sends one SetFecha frame carrying padded credentials and a date over an AccesstoolPort, then
 * turns the outcome into events. A reply with no error code posts the OK event with the reply
 * frame. A wrong-password or other error code, a timeout, or a malformed reply is logged. It is
 * then posted as a CommunicationExceptionMessage with the originating port, under the error or
 * timeout topic.
 */
using System;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Communication.Messages;
using EventManager;
using Logger;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.SetFecha
{
    public class SetFechaOperation : BaseOperation
    {
        public const string EVENT_CONTEXT_NAME = "SetFechaOperacion";
        public const string EVENT_OK = "SetFechaOperacionOk";
        public const string EVENT_TIMEOUT = "SetFechaOperacionTimeout";
        public const string EVENT_ERROR = "SetFechaOperacionError";

        private readonly AccesstoolPort _port;
        private readonly string _credenciales;
        private readonly DateTime _fecha;

        public SetFechaOperation(AccesstoolPort port, string credenciales, DateTime fecha)
            : base(EVENT_CONTEXT_NAME)
        {
            _port = port;
            // Credentials are left-padded with '0' to at least six characters, so "123" becomes
            // "000123". Longer strings are kept unchanged, and a null value throws here.
            _credenciales = credenciales.PadLeft(6, '0');
            _fecha = fecha;
        }

        protected override void Run()
        { 
            // Run only sends the frame. Every result arrives through the three callbacks, and each
            // callback posts exactly one event.
            _port.Send(new SetFechaSendFrame(_port.GetNextFrameId(), _credenciales, _fecha), FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack, 1, 1000, 3);
        }

        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            // The cast requires the reply to derive from BaseReceiveFrame. Only NoError counts as
            // success.
            var errorCode = ((BaseReceiveFrame)receivedFrame).ErrorCode;
            if (errorCode == ErrorCode.NoError)
            {
                ComunicationEventManager.Instance.PostMessage(new FrameMessage<SetFechaReceiveFrame>(EVENT_OK, (SetFechaReceiveFrame)receivedFrame));
                return;
            }

            Exception exception;
            // Only a wrong password gets its own text. Any other error code becomes a generic
            // communication error, and both go out under EVENT_ERROR.
            if (errorCode == ErrorCode.PasswordIncorrecto)
            {
                exception = new Exception("La Contraseña introducida no es correcta.");
            }
            else
            {
                exception = new Exception("Error de comunicación con el Dispositivo.");
            }

            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Received Frame en {0}", Name), exception));
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, exception, sentFrame.OriginPort));
        }

        private void FrameTimeoutCallback(SendFrame sentFrame)
        {
            // Timeouts use their own topic, EVENT_TIMEOUT, so listeners can tell them apart from
            // protocol errors.
            var exception = new TimeoutException("El Dispositivo no contestó a tiempo al último comando.");
            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Timeout en {0}", Name), exception));
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_TIMEOUT, exception, sentFrame.OriginPort));
        }

        private void FrameErrorCallBack(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            var exception = new Exception("El formato de la trama recibida no es correcto.");
            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Error Frame en {0}", Name), exception));
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, exception, sentFrame.OriginPort));
        }
    }
}
