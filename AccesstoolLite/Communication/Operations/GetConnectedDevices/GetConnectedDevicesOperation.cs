/*
 * Probes every serial port name the system reports by opening the port and sending a device-info
 * request, skipping ports that are busy with another operation. Each probed port gets an entry in
 * _devices, keyed by address. The entry is marked answered when a reply, timeout, frame error, or
 * open/send failure comes in. A port that answers with a device-info frame is renamed to the
 * reported serial number, registered with PortManager and announced. The finished event is posted
 * whenever the check finds every tracked entry answered.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using AccesstoolLite.Communication.Messages;
using AccesstoolLite.Communication.Operations.GetDeviceInfo;
using EventManager;
using Logger;
using SerialPort;

namespace AccesstoolLite.Communication.Operations.GetConnectedDevices
{
    public class GetConnectedDevicesOperation : BaseOperation
    {
        public const string EVENT_CONTEXT_NAME = "GetConnectedDevicesOperation";
        public const string EVENT_DEVICE_DETECTED = "GetConnectedDevicesDeviceDetected";
        public const string EVENT_FINISHED = "GetConnectedDevicesFinished";

        /// <summary>
        /// Search state per port address. Run clears it, so entries from an earlier Run do not hold
        /// up or skew completion.
        /// </summary>
        private readonly Dictionary<string, DeviceSearchResult> _devices;

        public GetConnectedDevicesOperation()
            : base(EVENT_CONTEXT_NAME)
        {
            _devices = new Dictionary<string, DeviceSearchResult>();
        }

        protected override void Run()
        {
            var ports = System.IO.Ports.SerialPort.GetPortNames();

            // With no ports there are no callbacks to post the finished event, so Run posts it and
            // stops.
            if (ports.Length == 0)
            {
                ComunicationEventManager.Instance.PostMessage(new EmptyMessage(EVENT_FINISHED));
                return;
            }

            _devices.Clear();

            foreach (var address in ports)
            {
                // Reuses the port PortManager already knows for this address, otherwise builds one
                // using the address for both arguments. Busy ports get no entry, so they never
                // delay completion.
                var port = PortManager.Instance.GetPortByAddress<AccesstoolPort>(address) ?? new AccesstoolPort(address, address);
                if (port.IsAnyOperationRunning)
                {
                    continue;
                }

                try
                {
                    port.Open();
                    // The entry is added before Send because every callback indexes _devices by
                    // port address.
                    _devices.Add(address, new DeviceSearchResult(port));
                    port.Send(new GetDeviceInfoSendFrame(port.GetNextFrameId()), FrameReceivedCallback, FrameTimeoutCallback, FrameErrorCallBack, 1, 300, 1);
                }
                catch (Exception e)
                {
                    // The port opened before the send failed is closed again.
                    if (_devices.ContainsKey(port.Address))
                    {
                        _devices[port.Address].AnswerArrived = true;
                        _devices[port.Address].DeviceInPort = false;
                        port.Close();
                    }
                    ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Error al abrir el puerto {0} en {1}", port.Address, EVENT_CONTEXT_NAME), e));
                }
            }

            // Handles the case where no probe is pending, for example every port busy or failing
            // to open. All() over an empty or fully answered set is true, and no callback would
            // post the event.
            if (IsSearchOperationFinished())
            {
                ComunicationEventManager.Instance.PostMessage(new EmptyMessage(EVENT_FINISHED));
            }
        }

        private void FrameReceivedCallback(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            var answer = receivedFrame as GetDeviceInfoReceiveFrame;

            // A reply of any other frame type counts as a failed probe: the port is closed and its
            // entry ends with no device.
            if (answer == null)
            {
                EndDeviceSearchInPort(sentFrame.OriginPort);
                return;
            }

            _devices[receivedFrame.OriginPort.Address].AnswerArrived = true;
            _devices[receivedFrame.OriginPort.Address].DeviceInPort = true;

            // The port takes the serial number from the reply as its name before it is registered
            // and the detection is announced.
            _devices[receivedFrame.OriginPort.Address].Port.Name = answer.NumeroSerie;

            PortManager.Instance.AddPort(receivedFrame.OriginPort);

            ComunicationEventManager.Instance.PostMessage(new FrameMessage<GetDeviceInfoReceiveFrame>(EVENT_DEVICE_DETECTED, answer));

            if (IsSearchOperationFinished())
            {
                ComunicationEventManager.Instance.PostMessage(new EmptyMessage(EVENT_FINISHED));
            }
        }

        private void FrameTimeoutCallback(SendFrame sentFrame)
        {
            EndDeviceSearchInPort(sentFrame.OriginPort);
        }

        private void FrameErrorCallBack(SendFrame sentFrame, ReceiveFrame receivedFrame)
        {
            EndDeviceSearchInPort(sentFrame.OriginPort);
        }

        /// <summary>
        /// Marks the port answered with no device and closes it; a failed close is only logged.
        /// Then it may complete the search.
        /// </summary>
        private void EndDeviceSearchInPort(Port port)
        {
            if (_devices[port.Address] != null)
            {
                _devices[port.Address].AnswerArrived = true;
                _devices[port.Address].DeviceInPort = false;
            }
            try
            {
                port.Close();
            }
            catch (Exception e)
            {
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, string.Format("Error al cerrar el puerto {0} en {1}", port.Address, EVENT_CONTEXT_NAME), e));
            }

            if (IsSearchOperationFinished())
            {
                ComunicationEventManager.Instance.PostMessage(new EmptyMessage(EVENT_FINISHED));
            }
        }

        /// <summary>
        /// True once every tracked port has a final outcome, and also true when nothing is tracked.
        /// </summary>
        private bool IsSearchOperationFinished()
        {
            return _devices.Values.All(r => r.AnswerArrived);
        }
    }
}
