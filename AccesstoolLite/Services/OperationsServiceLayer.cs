/*
 * Runs device operations (detecting connected devices, reading events, setting the password, date
 * and device configuration, and a periodic update timer) as commands queued on the shared
 * CommandManager, and re-exposes their outcomes as ordinary .NET events. Each public method builds
 * a new operation, stores it in that kind's field, sets the busy flags, routes the operation's
 * events to this instance and enqueues it. The EventListener handlers receive the operation's
 * messages by context and topic, cast the payload, raise the matching event and then call the End
 * helper. The End helper clears the busy flags and unroutes the operation held in the field. Busy
 * state lives in two notifying properties and in a flag on the port itself.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.Operations.GetConnectedDevices;
using AccesstoolLite.Communication.Operations.GetEventos;
using AccesstoolLite.Communication.Operations.GetDeviceInfo;
using AccesstoolLite.Communication.Operations.SetPassword;
using AccesstoolLite.Communication.Operations.SetFecha;
using AccesstoolLite.Communication.Operations.SetDeviceConfiguration;
using AccesstoolLite.Services.Operations;
using CommandManager;
using EventManager;

namespace AccesstoolLite.Services
{
    using Communication.EventArgs;
    using Communication.Messages;

    public class OperationsServiceLayer : INotifyPropertyChanged
    {
        #region Declarations

        /// <summary>
        /// Raised by the timer tick handler when the countdown reaches exactly zero; the sender is
        /// this instance and the event args are null.
        /// </summary>
        public event EventHandler UpdateDeviceTimerFired;

        public event EventHandler<FrameEventArgs<GetDeviceInfoReceiveFrame>> GetConnectedDevicesOperationDetected;

        public event EventHandler GetConnectedDevicesOperationFinished;

        public event EventHandler<FrameEventArgs<GetEventosReceiveFrame>> GetEventosOperationDataReceived;

        public event EventHandler GetEventosOperationFinished;

        public event EventHandler<CommunicationExceptionEventArgs> GetEventosOperationError;

        public event EventHandler SetPasswordOperationOk;

        public event EventHandler<CommunicationExceptionEventArgs> SetPasswordOperationError;

        public event EventHandler SetFechaOperationOk;

        public event EventHandler<CommunicationExceptionEventArgs> SetFechaOperationError;

        public event EventHandler SetDeviceConfigurationOperationOk;

        public event EventHandler<CommunicationExceptionEventArgs> SetDeviceConfigurationOperationError;
       
        /// <summary>
        /// A single boolean, not a count: RunCommunicationOperation sets it and any
        /// EndCommunicationOperation clears it, whichever operation ends.
        /// </summary>
        private bool _isAnyOperationRunning;
        private bool _isDeviceDetectionRunning;
        /// <summary>
        /// Ticks left before UpdateDeviceTimerFired. It is decremented once per timer tick and
        /// reset to the configured DevicesUpdateSeconds by the constructor and by
        /// GetConnectedDevices.
        /// </summary>
        private int _devicesUpdateSecondsRemain;

		/// <summary>
		/// Each field holds the most recently started operation of its kind. A completion handler
		/// ends whatever instance the field holds when it runs, so starting a second operation of
		/// the same kind replaces the first in that field.
		/// </summary>
		private TimerOperation _devicesUpdateTimerOperation;
		private GetConnectedDevicesOperation _getConnectedDevicesOperation;
		private GetEventosOperation _getEventosOperation;
		private SetPasswordOperation _setPasswordOperation;
		private SetFechaOperation _setFechaOperation;
		private SetDeviceConfigurationOperation _setDeviceConfigurationOperation;


	    #endregion

        #region Constructors

        public OperationsServiceLayer()
        {
            _isAnyOperationRunning = false;
            // The countdown starts at the configured interval, so the first automatic fire comes
            // after a full interval of ticks.
            _devicesUpdateSecondsRemain = ServiceLocator.ConfigurationService.DevicesUpdateSeconds;
        }

	    #endregion

        #region Properties

        public bool IsAnyOperationRunning
        {
            get
            {
                return _isAnyOperationRunning;
            }
            set
            {
                // Skipping unchanged values keeps bindings from being notified again when an
                // operation starts while the flag is already true.
                if (_isAnyOperationRunning == value)
                {
                    return;
                }
                
                _isAnyOperationRunning = value;

                RaisePropertyChanged("IsAnyOperationRunning");
            }
        }

        public bool IsDeviceDetectionRunning
        {
            get
            {
                return _isDeviceDetectionRunning;
            }
            set
            {
                if (_isDeviceDetectionRunning == value)
                {
                    return;
                }

                _isDeviceDetectionRunning = value;

                RaisePropertyChanged("IsDeviceDetectionRunning");
            }
        }

    	#endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        #region Private Event Methods

        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// This handler is reached only while the timer operation's events are routed to this
        /// instance, that is, between StartAutomaticDevicesUpdate and StopAutomaticDevicesUpdate.
        /// </summary>
        [EventListener(TimerOperation.EVENT_CONTEXT_NAME, new[] { TimerOperation.EVENT_TIMER_TICK })]
        private void AutomaticUpdateDevicesTimerCallback(object data)
        {
            // While automatic update is disabled, ticks do not count down, so the countdown stays
            // frozen at its current value.
            if (!ServiceLocator.ConfigurationService.AutomaticDevicesUpdateEnabled)
            {
                return;
            }

            _devicesUpdateSecondsRemain--;

            // For example, with DevicesUpdateSeconds = 3 the event fires on the third tick after a
            // reset (3→2→1→0). Later ticks take the count to -1, -2 and so on, and the equality
            // test fails, so it does not fire again until GetConnectedDevices resets the count.
            if (_devicesUpdateSecondsRemain ==0 && UpdateDeviceTimerFired != null)
            {
                UpdateDeviceTimerFired(this, null);
            }
        }

        [EventListener(GetConnectedDevicesOperation.EVENT_CONTEXT_NAME, new[] { GetConnectedDevicesOperation.EVENT_DEVICE_DETECTED })]
        public void OnGetConnectedDevicesOperationDeviceDetected(object data)
        {
            // The payload must be a FrameMessage of GetDeviceInfoReceiveFrame; any other type
            // makes this cast throw.
            var message = (FrameMessage<GetDeviceInfoReceiveFrame>)data;

            if (GetConnectedDevicesOperationDetected != null)
            {
                GetConnectedDevicesOperationDetected(this, new FrameEventArgs<GetDeviceInfoReceiveFrame>(message));
            }
        }

        [EventListener(GetConnectedDevicesOperation.EVENT_CONTEXT_NAME, new[] { GetConnectedDevicesOperation.EVENT_FINISHED })]
        public void OnGetConnectedDevicesOperationFinished(object data)
        {
            // Lanzar el evento
            if (GetConnectedDevicesOperationFinished != null)
            {
                // The event is raised before EndDetectDevicesOperation, so subscribers still see
                // IsDeviceDetectionRunning as true.
                GetConnectedDevicesOperationFinished(this, null);
            }

            // Operacion finalizada
            EndDetectDevicesOperation(_getConnectedDevicesOperation);
        }

        /// <summary>
        /// One method serves both the finished and data-received topics and tells them apart by
        /// message.Topic.
        /// </summary>
        [EventListener(GetEventosOperation.EVENT_CONTEXT_NAME, new[] { GetEventosOperation.EVENT_FINISHED })]
        [EventListener(GetEventosOperation.EVENT_CONTEXT_NAME, new[] { GetEventosOperation.EVENT_DATA_RECEIVED })]
        public void OnGetEventosOperationDataReceived(object data)
        {
            var message = (FrameMessage<GetEventosReceiveFrame>)data;

            // Data frames are only forwarded; the operation stays active and routed until a
            // non-data topic arrives.
            if (message.Topic.Equals(GetEventosOperation.EVENT_DATA_RECEIVED))
            {
                if (GetEventosOperationDataReceived != null)
                {
                    GetEventosOperationDataReceived(this, new FrameEventArgs<GetEventosReceiveFrame>(message));
                }
            }
            else
            {
                // Lanzar el evento
                if (GetEventosOperationFinished != null)
                {
                    GetEventosOperationFinished(this, null);
                }

                // Operacion finalizada
                EndCommunicationOperation(_getEventosOperation, (AccesstoolPort)message.Frames[0].OriginPort);
            }

        }

        [EventListener(GetEventosOperation.EVENT_CONTEXT_NAME, new[] { GetEventosOperation.EVENT_TIMEOUT })]
        [EventListener(GetEventosOperation.EVENT_CONTEXT_NAME, new[] { GetEventosOperation.EVENT_ERROR })]
        public void OnGetEventosOperationError(object data)
        {
            // Timeout and error share this handler; both deliver a CommunicationExceptionMessage
            // that carries the exception and the port.
            var message = (CommunicationExceptionMessage)data;

            if (GetEventosOperationError != null)
            {
                GetEventosOperationError(this, new CommunicationExceptionEventArgs(message.Exception, message.Port));
            }

            // The busy flags are cleared and the operation unrouted on failure as well, so another
            // operation can start.
            EndCommunicationOperation(_getEventosOperation, (AccesstoolPort)message.Port);
        }

        [EventListener(SetPasswordOperation.EVENT_CONTEXT_NAME, new[] { SetPasswordOperation.EVENT_OK })]
        public void OnSetPasswordOperationOk(object data)
        {
            var message = (FrameMessage<SetPasswordReceiveFrame>)data;

            if (SetPasswordOperationOk != null)
            {
                SetPasswordOperationOk(this, null);
            }

            // The port is read from the reply frame rather than stored when the operation started.
            EndCommunicationOperation(_setPasswordOperation, (AccesstoolPort)message.Frames[0].OriginPort);
        }

        [EventListener(SetPasswordOperation.EVENT_CONTEXT_NAME, new[] { SetPasswordOperation.EVENT_TIMEOUT })]
        [EventListener(SetPasswordOperation.EVENT_CONTEXT_NAME, new[] { SetPasswordOperation.EVENT_ERROR })]
        public void OnSetPasswordOperationError(object data)
        {
            var message = (CommunicationExceptionMessage)data;

            if (SetPasswordOperationError != null)
            {
                SetPasswordOperationError(this, new CommunicationExceptionEventArgs(message.Exception, message.Port));
            }

            // The error path ends the operation exactly as the OK path does, after raising the
            // error event.
            EndCommunicationOperation(_setPasswordOperation, (AccesstoolPort)message.Port);
        }

        [EventListener(SetFechaOperation.EVENT_CONTEXT_NAME, new[] { SetFechaOperation.EVENT_OK })]
        public void OnSetFechaOperationOk(object data)
        {
            var message = (FrameMessage<SetFechaReceiveFrame>)data;

            if (SetFechaOperationOk != null)
            {
                SetFechaOperationOk(this, null);
            }

            // Success ends the operation using the port in the first reply frame.
            EndCommunicationOperation(_setFechaOperation, (AccesstoolPort)message.Frames[0].OriginPort);
        }

        [EventListener(SetFechaOperation.EVENT_CONTEXT_NAME, new[] { SetFechaOperation.EVENT_TIMEOUT })]
        [EventListener(SetFechaOperation.EVENT_CONTEXT_NAME, new[] { SetFechaOperation.EVENT_ERROR })]
        public void OnSetFechaOperationError(object data)
        {
            var message = (CommunicationExceptionMessage)data;

            if (SetFechaOperationError != null)
            {
                SetFechaOperationError(this, new CommunicationExceptionEventArgs(message.Exception, message.Port));
            }

            EndCommunicationOperation(_setFechaOperation, (AccesstoolPort)message.Port);
        }

        [EventListener(SetDeviceConfigurationOperation.EVENT_CONTEXT_NAME, new[] { SetDeviceConfigurationOperation.EVENT_OK })]
        public void OnSetDeviceConfigurationOperationOk(object data)
        {
            var message = (FrameMessage<SetDeviceConfigurationReceiveFrame>)data;

            if (SetDeviceConfigurationOperationOk != null)
            {
                SetDeviceConfigurationOperationOk(this, null);
            }

            // Ends the configuration operation on the port of the first reply frame, clearing both
            // busy flags.
            EndCommunicationOperation(_setDeviceConfigurationOperation, (AccesstoolPort)message.Frames[0].OriginPort);
        }

        [EventListener(SetDeviceConfigurationOperation.EVENT_CONTEXT_NAME, new[] { SetDeviceConfigurationOperation.EVENT_ERROR })]
        [EventListener(SetDeviceConfigurationOperation.EVENT_CONTEXT_NAME, new[] { SetDeviceConfigurationOperation.EVENT_TIMEOUT })]
        public void OnSetDeviceConfigurationOperationError(object data)
        {
            var message = (CommunicationExceptionMessage)data;

            if (SetDeviceConfigurationOperationError != null)
            {
                SetDeviceConfigurationOperationError(this, new CommunicationExceptionEventArgs(message.Exception, message.Port));
            }

            // The error path ends the operation the same way as the OK path, using the port from
            // the exception message.
            EndCommunicationOperation(_setDeviceConfigurationOperation, (AccesstoolPort)message.Port);
        }
        #region Public Methods

        public void GetConnectedDevices()
        {
            // Resetting the countdown here means a manual detection also restarts the full
            // interval before the next automatic fire.
            _devicesUpdateSecondsRemain = ServiceLocator.ConfigurationService.DevicesUpdateSeconds;

			_getConnectedDevicesOperation = new GetConnectedDevicesOperation();
            RunDetectDevicesOperation(_getConnectedDevicesOperation);
        }

        public void StartAutomaticDevicesUpdate()
        {
            // Each start creates a new timer operation; Stop unroutes only the instance started
            // last.
            _devicesUpdateTimerOperation = new TimerOperation();
            RunOperation(_devicesUpdateTimerOperation);
        }

        public void StopAutomaticDevicesUpdate()
        {
            // Stopping only unroutes this instance's listeners from the timer operation, so ticks
            // no longer reach AutomaticUpdateDevicesTimerCallback.
            EndOperation(_devicesUpdateTimerOperation);
        }

        public void GetEventos(AccesstoolPort port, string credenciales)
        {
            _getEventosOperation = new GetEventosOperation(port, credenciales);
            // The port is passed both to the operation and to the helper, which sets the port's
            // busy flag.
            RunCommunicationOperation(_getEventosOperation, port);
        }

        public void SetPassword(AccesstoolPort port, string credenciales, string newPassword)
        {
            _setPasswordOperation = new SetPasswordOperation(port, credenciales, newPassword);
            RunCommunicationOperation(_setPasswordOperation, port);
        }

        /// <summary>
        /// This overload takes the credentials and new password as raw bytes instead of strings; it
        /// follows the same run path.
        /// </summary>
        public void SetPassword(AccesstoolPort port, byte[] credenciales, byte[] newPassword)
        {
            _setPasswordOperation = new SetPasswordOperation(port, credenciales, newPassword);
            RunCommunicationOperation(_setPasswordOperation, port);
        }

        public void SetFecha(AccesstoolPort port, string credenciales, DateTime fecha)
        {
            _setFechaOperation = new SetFechaOperation(port, credenciales, fecha);
            RunCommunicationOperation(_setFechaOperation, port);
        }
        /// <summary>
        /// The five flags are passed through to the operation in the same order.
        /// </summary>
        public void SetDeviceConfiguration(AccesstoolPort port, string credenciales, 
            bool isEmisorCanal1Enabled, bool isEmisorCanal2Enabled, bool isEmisorCanal3Enabled, bool isEmisorCanal4Enabled, bool isTagCanal1Enabled)
        {
            _setDeviceConfigurationOperation = new SetDeviceConfigurationOperation(port, 
                credenciales, isEmisorCanal1Enabled, isEmisorCanal2Enabled, isEmisorCanal3Enabled, 
                isEmisorCanal4Enabled, isTagCanal1Enabled);
            RunCommunicationOperation(_setDeviceConfigurationOperation, port);
        }

        #endregion

        #region Private methods

        private void RunOperation(Command operation)
        {
            // Routing is set up before enqueueing, so events the command raises as soon as it runs
            // already reach this instance's listeners.
            operation.RouteEvents(this);
            CommandManager.CommandManager.Instance.EnqueueCommand(operation, this);
        }

        private void EndOperation(Command operation)
        {
            operation.UnrouteEvents(this);
        }

        private void RunDetectDevicesOperation(Command operation)
        {
            IsDeviceDetectionRunning = true;
            RunOperation(operation);
        }

        private void EndDetectDevicesOperation(Command operation)
        {
            // Events are unrouted before the detection flag drops, so no further detection
            // messages arrive once the flag reads false.
            EndOperation(operation);
            IsDeviceDetectionRunning = false;
        }

        private void RunCommunicationOperation(Command operation, AccesstoolPort port)
        {
            IsAnyOperationRunning = true;
            // The port has its own busy flag, alongside the global one, which is set for the
            // duration of the operation.
            port.IsAnyOperationRunning = true;
            RunOperation(operation);
        }

        private void EndCommunicationOperation(Command operation, AccesstoolPort port)
        {
            // Both flags are cleared before unrouting; the global flag goes false even if an
            // operation on another port is still running.
            IsAnyOperationRunning = false;
            port.IsAnyOperationRunning = false;
            EndOperation(operation);
        }

        #endregion
    }
}
