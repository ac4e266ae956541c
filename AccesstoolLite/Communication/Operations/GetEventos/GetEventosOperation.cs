/*
 * Downloads the event records stored on the device. One request frame carries the password, padded
 * to six digits, and the device answers it with a series of reply frames. Each data frame is
 * posted as EVENT_DATA_RECEIVED. The frame marked as ended is posted as EVENT_FINISHED, and the
 * port then stops receiving for that request. A password rejection, any other device error, a
 * badly formed frame or a timeout is logged and posted as an exception message.
 */
using System;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Communication.Messages;
using EventManager;
using Logger;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.GetEventos
{
    public class GetEventosOperation : BaseOperation
    {
        public const string EVENT_CONTEXT_NAME = "GetEventosOperacion";
        public const string EVENT_DATA_RECEIVED = "GetEventosOperacionDataReceived";
        public const string EVENT_FINISHED = "GetEventosOperacionFinished";
        public const string EVENT_TIMEOUT = "GetEventosOperacionTimeout";
        public const string EVENT_ERROR = "GetEventosOperacionError";

        private readonly AccesstoolPort _port;
        private readonly string _passwordActual;

        public GetEventosOperation(AccesstoolPort port, string passwordActual)
            : base(EVENT_CONTEXT_NAME)
        {
            _port = port;
            // The password is padded on the left to six characters, so "123" becomes "000123". A
            // longer password is kept as it is.
            _passwordActual = passwordActual.PadLeft(6, '0');
        }

        #region Public Methods
        protected override void Run()
        {
            // Reception for this request stays open across several reply frames. Only the ended
            // frame closes it, through the CancelReception call below.
            _port.Send(new GetEventosSendFrame(_port.GetNextFrameId(), _passwordActual), FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack, -1, 120000, 3);
        }
        #endregion Public Methods

        #region Private Methods

        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            var receivedFrameErrorCode = ((BaseReceiveFrame) receivedFrame).ErrorCode;

            if (receivedFrameErrorCode == ErrorCode.NoError)
            {
                // The event name depends on whether the frame is the final one. Data frames and
                // the final frame both carry the parsed frame.
                ComunicationEventManager.Instance.PostMessage(
                    ((GetEventosReceiveFrame) receivedFrame).OperationHasEnded
                        ? (Message) new FrameMessage<GetEventosReceiveFrame>(EVENT_FINISHED, (GetEventosReceiveFrame) receivedFrame)
                        : (Message) new FrameMessage<GetEventosReceiveFrame>(EVENT_DATA_RECEIVED, (GetEventosReceiveFrame) receivedFrame));
            }
            else
            {
                // Only PasswordIncorrecto gets its own message. Every other error code shares the
                // generic communication message.
                Exception ex = (receivedFrameErrorCode == ErrorCode.PasswordIncorrecto) ? new Exception("La Contraseña introducida no es correcta.") : new Exception("Error de comunicación con el Dispositivo.");
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Received Frame en {0}", Name), ex));
                ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, ex, sentFrame.OriginPort));
            }

            // This check runs after both branches, so an ended frame that carries an error code
            // also closes reception. Data frames leave it open.
            if (((GetEventosReceiveFrame) receivedFrame).OperationHasEnded)
            {
                // The sent frame's id tells the port which pending request to stop receiving for.
                receivedFrame.OriginPort.CancelReception(sentFrame.Id);
            }
        }

        private void FrameTimeoutCallback(SendFrame sentFrame)
        {
            var ex = new TimeoutException("El Dispositivo no contestó a tiempo al último comando.");
            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Timeout en {0}", Name), ex));
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_TIMEOUT, ex, sentFrame.OriginPort));
        }

        private void FrameErrorCallBack(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            var ex = new Exception("El formato de la trama recibida no es correcto.");
            ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Error Frame en {0}", Name), ex));
            ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, ex, sentFrame.OriginPort));
        }

        #endregion Private Methods
    }
}
