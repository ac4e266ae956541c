/*
 * Handles a single device-information request. Run sends one request frame through the port,
 * tagged with a fresh frame id, and passes three callbacks. Whichever callback the port calls
 * turns the outcome into a message on the shared communication event manager. A good reply is
 * posted under EVENT_OK together with the parsed frame. A reply with an error code, a badly formed
 * frame or a timeout is first logged, then posted as an exception message that carries the port
 * the request went out on.
 */
using System;
using AccesstoolLite.Communication.Generic;
using AccesstoolLite.Communication.Messages;
using EventManager;
using Logger;
using SerialPort; 

namespace AccesstoolLite.Communication.Operations.GetDeviceInfo
{
    public class GetDeviceInfoOperation : BaseOperation
    {
        /// <summary>
        /// Listeners match on these event names. The OK event carries the frame, while the timeout
        /// and error events carry an exception and the origin port.
        /// </summary>
        public const string EVENT_CONTEXT_NAME = "GetInfoOperacion";
        public const string EVENT_OK = "GetInfoOperacionOk";
        public const string EVENT_TIMEOUT = "GetInfoOperacionTimeout";
        public const string EVENT_ERROR = "GetInfoOperacionError";

        private readonly AccesstoolPort _port;

        public GetDeviceInfoOperation(AccesstoolPort port)
            : base(EVENT_CONTEXT_NAME)
        {
            _port = port;
        }

        #region Public Methods
        protected override void Run()
        {
            // Each run takes a new id from the port for its request frame, so repeated runs never
            // reuse an id from this port.
            _port.Send(new GetDeviceInfoSendFrame(_port.GetNextFrameId()), FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack, 1, 1000, 3);
        }
        #endregion Public Methods

        #region Private Methods
        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            // A reply that parsed correctly can still carry a device error code, so success is
            // decided here on ErrorCode and not on the frame merely having arrived.
            var receivedFrameErrorCode = ((BaseReceiveFrame) receivedFrame).ErrorCode;

            if (receivedFrameErrorCode == ErrorCode.NoError)
            {
                ComunicationEventManager.Instance.PostMessage(new FrameMessage<GetDeviceInfoReceiveFrame>(EVENT_OK, (GetDeviceInfoReceiveFrame) receivedFrame));
            }
            else
            {
                var ex = new Exception("Error de comunicación con el Dispositivo.");
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Excepción Received Frame en {0}", Name), ex));
                // Device error codes and badly formed frames both post EVENT_ERROR. A listener can
                // tell them apart only by the exception message.
                ComunicationEventManager.Instance.PostMessage(new CommunicationExceptionMessage(EVENT_ERROR, ex, sentFrame.OriginPort));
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
