/*
 * Backs a device configuration screen: it copies the selected device's stored fields into bindable
 * editor properties and sends the user's password, date and channel changes to the device. It
 * writes the edits back to the entity and database. A SelectedDeviceItem change on
 * DeviceDataService feeds the DeviceItem setter, which moves the PropertyChanged subscription to
 * the new item and reloads every editor. Each device operation sets the status to
 * OperationRunning, hides the other two message panels, attaches the matching Ok/Error handlers of
 * the operations service and sends the request on the port found by serial number. The handler
 * that runs restores the status, detaches both handlers and shows the result, and any Status
 * change re-evaluates every command's CanExecute.
 */
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.EventArgs;
using AccesstoolLite.Database;
using AccesstoolLite.Database.Model;
using AccesstoolLite.Modules.Devices.Models;
using AccesstoolLite.Modules.Devices.Services;
using AccesstoolLite.Modules.Generics.Model;
using AccesstoolLite.Modules.Generics.ViewModels;
using AccesstoolLite.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SerialPort;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace AccesstoolLite.Modules.Devices.ViewModels
{
    public class DeviceConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Sends the password, date and channel requests; results arrive only through the Ok/Error
        /// events that each request method attaches just before sending.
        /// </summary>
        private readonly OperationsServiceLayer _operationsService;
        private readonly DeviceDataService _deviceDataService;

        /// <summary>
        /// Currently edited device; the DeviceItem setter keeps this view model subscribed to the
        /// PropertyChanged of this one item only.
        /// </summary>
        private DeviceItem _deviceItem;
        /// <summary>
        /// Status saved by SetPassword so that a failed change can return the device to it; the
        /// date and configuration handlers do not use it and set Connected instead.
        /// </summary>
        private DeviceStatus _statusBeforePasswordChange;

        /// <summary>
        /// Editor copies of the device fields; SaveCurrentDeviceData writes back Descripcion, but
        /// not NumeroSerie or the two version strings, which are only loaded.
        /// </summary>
        private string _numeroSerie;
        private string _versionHardware;
        private string _versionSoftware;
        private string _descripcion;

        /// <summary>
        /// Loaded from Device.Credenciales and saved back to it; after a successful password change
        /// it takes the new password.
        /// </summary>
        private string _currentPassword;
        private string _newPassword;
        private string _newPasswordRepeat;

        /// <summary>
        /// Null means no date chosen; SetFechaCommand stays disabled while it is null.
        /// </summary>
        private DateTime? _manualDateTime;

        /// <summary>
        /// Channel flags; SetDeviceConfiguration sends all five and SaveCurrentDeviceData persists
        /// them.
        /// </summary>
        private bool _isEmisorCanal1Enabled;
        private bool _isEmisorCanal2Enabled;
        private bool _isEmisorCanal3Enabled;
        private bool _isEmisorCanal4Enabled;
        private bool _isTagCanal1Enabled;

        /// <summary>
        /// Generic editors are enabled whenever a device is selected; communication editors only
        /// while its status is Connected.
        /// </summary>
        private bool _deviceDataEditorsEnabled;
        private bool _deviceCommunicationDataEditorsEnabled;

        /// <summary>
        /// Button caption and panel visibility of the password panel;
        /// SetChangePasswordPanelVisibility flips both together.
        /// </summary>
        private string _setChangePasswordPanelCommandText;
        private Visibility _changePasswordPanelVisibility;

        /// <summary>
        /// One message panel per operation; starting an operation hides the other two so only the
        /// current result shows.
        /// </summary>
        private ProcessMessageViewModel _passwordMessageViewModel;
        private ProcessMessageViewModel _fechaMessageViewModel;
        private ProcessMessageViewModel _configuracionMessageViewModel;

        public DeviceItem DeviceItem
        {
            get
            {
                return _deviceItem;
            }

            // The equality check avoids reloading, and so overwriting, the editors when the same
            // item is assigned again. The old item is unsubscribed before the new one is
            // subscribed, so status changes of a previously selected device no longer re-evaluate
            // these commands. LoadCurrentDeviceData then replaces every editor value, discarding
            // unsaved edits.
            set
            {
                if (_deviceItem == value)
                {
                    return;
                }

                if (_deviceItem != null)
                {
                    _deviceItem.PropertyChanged -= OnDeviceItemPropertyChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += OnDeviceItemPropertyChanged;
                }

                _deviceItem = value;
                RaisePropertyChanged("DeviceItem");

                LoadCurrentDeviceData();
            }
        }

        public string NumeroSerie
        {
            get
            {
                return _numeroSerie;
            }

            set
            {
                if (_numeroSerie == value)
                {
                    return;
                }

                _numeroSerie = value;
                RaisePropertyChanged("NumeroSerie");
            }
        }

        public string VersionHardware
        {
            get
            {
                return _versionHardware;
            }

            set
            {
                if (_versionHardware == value)
                {
                    return;
                }

                _versionHardware = value;
                RaisePropertyChanged("VersionHardware");
            }
        }

        public string VersionSoftware
        {
            get
            {
                return _versionSoftware;
            }

            set
            {
                if (_versionSoftware == value)
                {
                    return;
                }

                _versionSoftware = value;
                RaisePropertyChanged("VersionSoftware");
            }
        }

        public string Descripcion
        {
            get
            {
                return _descripcion;
            }

            set
            {
                if (_descripcion == value)
                {
                    return;
                }

                _descripcion = value;
                RaisePropertyChanged("Descripcion");
            }
        }

        public string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }

            set
            {
                if (_currentPassword == value)
                {
                    return;
                }

                _currentPassword = value;
                RaisePropertyChanged("CurrentPassword");

                // SetPasswordCommandEnabled reads all three password fields, so each of their
                // setters re-evaluates the command.
                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }

            set
            {
                if (_newPassword == value)
                {
                    return;
                }

                _newPassword = value;
                RaisePropertyChanged("NewPassword");

                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        public string NewPasswordRepeat
        {
            get
            {
                return _newPasswordRepeat;
            }

            set
            {
                if (_newPasswordRepeat == value)
                {
                    return;
                }

                _newPasswordRepeat = value;
                RaisePropertyChanged("NewPasswordRepeat");

                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? ManualDateTime
        {
            get
            {
                return _manualDateTime;
            }

            set
            {
                if (_manualDateTime == value)
                {
                    return;
                }

                _manualDateTime = value;
                RaisePropertyChanged("ManualDateTime");

                // SetFechaCommand's CanExecute depends on HasValue, so clearing or setting the
                // date must refresh it.
                SetFechaCommand.RaiseCanExecuteChanged();
            }
        }

        public bool DeviceDataEditorsEnabled
        {
            get
            {
                return _deviceDataEditorsEnabled;
            }

            set
            {
                if (_deviceDataEditorsEnabled == value)
                {
                    return;
                }

                _deviceDataEditorsEnabled = value;
                RaisePropertyChanged("DeviceDataEditorsEnabled");
            }
        }

        public bool DeviceCommunicationDataEditorsEnabled
        {
            get
            {
                return _deviceCommunicationDataEditorsEnabled;
            }

            set
            {
                if (_deviceCommunicationDataEditorsEnabled == value)
                {
                    return;
                }

                _deviceCommunicationDataEditorsEnabled = value;
                RaisePropertyChanged("DeviceCommunicationDataEditorsEnabled");
            }
        }

        public bool IsEmisorCanal1Enabled
        {
            get
            {
                return _isEmisorCanal1Enabled;
            }

            set
            {
                if (_isEmisorCanal1Enabled == value)
                {
                    return;
                }

                _isEmisorCanal1Enabled = value;
                RaisePropertyChanged("IsEmisorCanal1Enabled");
            }
        }

        public bool IsEmisorCanal2Enabled
        {
            get
            {
                return _isEmisorCanal2Enabled;
            }

            set
            {
                if (_isEmisorCanal2Enabled == value)
                {
                    return;
                }

                _isEmisorCanal2Enabled = value;
                RaisePropertyChanged("IsEmisorCanal2Enabled");
            }
        }

        public bool IsEmisorCanal3Enabled
        {
            get
            {
                return _isEmisorCanal3Enabled;
            }

            set
            {
                if (_isEmisorCanal3Enabled == value)
                {
                    return;
                }

                _isEmisorCanal3Enabled = value;
                RaisePropertyChanged("IsEmisorCanal3Enabled");
            }
        }

        public bool IsEmisorCanal4Enabled
        {
            get
            {
                return _isEmisorCanal4Enabled;
            }

            set
            {
                if (_isEmisorCanal4Enabled == value)
                {
                    return;
                }

                _isEmisorCanal4Enabled = value;
                RaisePropertyChanged("IsEmisorCanal4Enabled");
            }
        }

        public bool IsTagCanal1Enabled
        {
            get
            {
                return _isTagCanal1Enabled;
            }

            set
            {
                if (_isTagCanal1Enabled == value)
                {
                    return;
                }

                _isTagCanal1Enabled = value;
                RaisePropertyChanged("IsTagCanal1Enabled");
            }
        }

        public string SetChangePasswordPanelCommandText
        {
            get
            {
                return _setChangePasswordPanelCommandText;
            }

            set
            {
                if (_setChangePasswordPanelCommandText == value)
                {
                    return;
                }

                _setChangePasswordPanelCommandText = value;
                RaisePropertyChanged("SetChangePasswordPanelCommandText");
            }
        }

        public Visibility ChangePasswordPanelVisibility
        {
            get
            {
                return _changePasswordPanelVisibility;
            }

            set
            {
                if (_changePasswordPanelVisibility == value)
                {
                    return;
                }

                _changePasswordPanelVisibility = value;
                RaisePropertyChanged("ChangePasswordPanelVisibility");
            }
        }

        public ProcessMessageViewModel PasswordMessageViewModel
        {
            get
            {
                return _passwordMessageViewModel;
            }

            set
            {
                if (_passwordMessageViewModel == value)
                {
                    return;
                }

                _passwordMessageViewModel = value;
                RaisePropertyChanged("PasswordMessageViewModel");
            }
        }

        public ProcessMessageViewModel FechaMessageViewModel
        {
            get
            {
                return _fechaMessageViewModel;
            }

            set
            {
                if (_fechaMessageViewModel == value)
                {
                    return;
                }

                _fechaMessageViewModel = value;
                RaisePropertyChanged("FechaMessageViewModel");
            }
        }

        public ProcessMessageViewModel ConfiguracionMessageViewModel
        {
            get
            {
                return _configuracionMessageViewModel;
            }

            set
            {
                if (_configuracionMessageViewModel == value)
                {
                    return;
                }

                _configuracionMessageViewModel = value;
                RaisePropertyChanged("ConfiguracionMessageViewModel");
            }
        }

        /// <summary>
        /// The message view models are created before anything that may call SetMessageData or
        /// IsVisible. Because _deviceItem is already null, assigning null returns at the setter's
        /// equality check and LoadCurrentDeviceData does not run. Editors therefore keep null
        /// strings until a device is first selected. Any assignment that reaches the password or
        /// date setters must stay after InitializeCommands, since those setters call
        /// RaiseCanExecuteChanged on the commands.
        /// </summary>
        public DeviceConfigurationViewModel(DeviceDataService deviceDataService, OperationsServiceLayer operationsService)
        {
            _deviceDataService = deviceDataService;
            _deviceDataService.PropertyChanged += OnDeviceDataServicePropertyChanged;

            _operationsService = operationsService;

            PasswordMessageViewModel = new ProcessMessageViewModel();
            FechaMessageViewModel = new ProcessMessageViewModel();
            ConfiguracionMessageViewModel = new ProcessMessageViewModel();

            DeviceItem = null;

            // Fields are set directly, so no change notification is raised for the initial caption
            // and collapsed panel.
            _setChangePasswordPanelCommandText = "Cambiar Contraseña";
            _changePasswordPanelVisibility = Visibility.Collapsed;

            InitializeCommands();
        }

        public RelayCommand SaveDataCommand
        {
            get;
            private set;
        }

        public RelayCommand SetPasswordCommand
        {
            get;
            private set;
        }

        public RelayCommand SetChangePasswordPanelCommand
        {
            get;
            private set;
        }

        public RelayCommand SetFechaCommand
        {
            get;
            private set;
        }

        public RelayCommand SetFechaActualCommand
        {
            get;
            private set;
        }

        public RelayCommand SetDeviceConfigurationCommand
        {
            get;
            private set;
        }

        private void InitializeCommands()
        {
            // SaveData needs only a selected device, the password, panel and current-date commands
            // also accept ConfigurationPending, while SetFecha and SetDeviceConfiguration require
            // Connected exactly.
            SaveDataCommand = new RelayCommand(SaveCurrentDeviceData, () => DeviceItem != null);
            SetPasswordCommand = new RelayCommand(SetPassword, SetPasswordCommandEnabled);
            SetChangePasswordPanelCommand = new RelayCommand(SetChangePasswordPanelVisibility, () => _deviceItem != null && (_deviceItem.Status == DeviceStatus.Connected || _deviceItem.Status == DeviceStatus.ConfigurationPending));
            SetFechaCommand = new RelayCommand(SetFecha, SetFechaCommandEnabled);
            SetFechaActualCommand = new RelayCommand(SetFechaActual, () => _deviceItem != null && (_deviceItem.Status == DeviceStatus.Connected || _deviceItem.Status == DeviceStatus.ConfigurationPending));
            SetDeviceConfigurationCommand = new RelayCommand(SetDeviceConfiguration, SetDeviceConfigurationCommandEnabled);
        }

        /// <summary>
        /// Both lines read the old visibility, so the caption must be computed before the
        /// visibility flips; from Collapsed the caption becomes the cancel text and the panel
        /// becomes Visible, and the next call reverses both.
        /// </summary>
        private void SetChangePasswordPanelVisibility()
        {
            SetChangePasswordPanelCommandText = _changePasswordPanelVisibility == Visibility.Collapsed ? "Cancelar cambio de Contraseña" : "Cambiar Contraseña";
            ChangePasswordPanelVisibility = _changePasswordPanelVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetFechaActual()
        {
            // Fills the editor with the local machine time; the user still has to run
            // SetFechaCommand to send it.
            ManualDateTime = DateTime.Now;
        }

        private void SetPassword()
        {
            // Status is switched first so the Status handler disables every command that needs
            // Connected or ConfigurationPending while the request is in flight. A failed change
            // gives the device back the status it had.
            _statusBeforePasswordChange = _deviceItem.Status;
            _deviceItem.Status = DeviceStatus.OperationRunning;

            FechaMessageViewModel.IsVisible = false;
            ConfiguracionMessageViewModel.IsVisible = false;
            PasswordMessageViewModel.SetMessageData(true, ProcessType.ProcessWorkingActivity, "Enviando la petición de cambio de contraseña");

            RouteSetPasswordOperationEvents();
            // The port is looked up through the PortManager singleton by the device's serial
            // number, and the editor values of the current and new password are sent.
            _operationsService.SetPassword(PortManager.Instance.GetPortByName<AccesstoolPort>(_deviceItem.Device.NumeroSerie), CurrentPassword, NewPassword);
        }

        /// <summary>
        /// Unlike SetPassword, the prior status is not saved; both date handlers set Connected
        /// afterwards.
        /// </summary>
        private void SetFecha()
        {
            _deviceItem.Status = DeviceStatus.OperationRunning;

            PasswordMessageViewModel.IsVisible = false;
            ConfiguracionMessageViewModel.IsVisible = false;
            FechaMessageViewModel.SetMessageData(true, ProcessType.ProcessWorkingActivity, "Enviando la petición de cambio de fecha");

            RouteSetFechaOperationEvents();
            // The credentials come from the stored Device entity, not from the CurrentPassword
            // editor. _manualDateTime has a value when this runs through SetFechaCommand, because
            // its CanExecute requires HasValue.
            _operationsService.SetFecha(PortManager.Instance.GetPortByName<AccesstoolPort>(_deviceItem.Device.NumeroSerie), _deviceItem.Device.Credenciales, _manualDateTime.Value);
        }

        /// <summary>
        /// Sends the five flags as they stand in the editors. Neither this method nor its handlers
        /// copy them into DeviceItem.Device; that happens only in SaveCurrentDeviceData.
        /// </summary>
        private void SetDeviceConfiguration()
        {
            _deviceItem.Status = DeviceStatus.OperationRunning;

            PasswordMessageViewModel.IsVisible = false;
            FechaMessageViewModel.IsVisible = false;
            ConfiguracionMessageViewModel.SetMessageData(true, ProcessType.ProcessWorkingActivity, "Enviando la configuración de canales");

            RouteSetDeviceConfigurationOperationEvents();
            _operationsService.SetDeviceConfiguration(PortManager.Instance.GetPortByName<AccesstoolPort>(_deviceItem.Device.NumeroSerie),
                                                      _deviceItem.Device.Credenciales,
                                                      _isEmisorCanal1Enabled,
                                                      _isEmisorCanal2Enabled,
                                                      _isEmisorCanal3Enabled,
                                                      _isEmisorCanal4Enabled,
                                                      _isTagCanal1Enabled);
        }

        /// <summary>
        /// Requires a usable status, non-empty current and new passwords, and an exact match with
        /// the repeat field. With Connected, current "a", new "b" and repeat "b", it returns true;
        /// a repeat of "c" or null gives false, and an empty new password gives false whatever the
        /// repeat holds.
        /// </summary>
        private bool SetPasswordCommandEnabled()
        {
            if (_deviceItem != null)
            {
                bool isAvailable = _deviceItem.Status == DeviceStatus.Connected || _deviceItem.Status == DeviceStatus.ConfigurationPending;
                if (isAvailable && !string.IsNullOrEmpty(CurrentPassword) && !string.IsNullOrEmpty(NewPassword))
                {
                    return NewPassword.Equals(NewPasswordRepeat);
                }
            }

            return false;
        }

        private bool SetFechaCommandEnabled()
        {
            // ConfigurationPending is excluded here, unlike the password command.
            return _deviceItem != null && _deviceItem.Status == DeviceStatus.Connected && _manualDateTime.HasValue;
        }

        private bool SetDeviceConfigurationCommandEnabled()
        {
            return _deviceItem != null && _deviceItem.Status == DeviceStatus.Connected;
        }

        /// <summary>
        /// CurrentPassword takes the new value before the new-password fields are cleared;
        /// reversing those lines would lose it. SaveCurrentDeviceData then writes it to
        /// Device.Credenciales and the database. Status is already Connected at that point, so the
        /// save's pending-to-connected step does not apply. Executing the panel command toggles the
        /// panel, which collapses it when it was open.
        /// </summary>
        private void OnSetPasswordOperationOk(object sender, EventArgs e)
        {
            DeviceItem.Status = DeviceStatus.Connected;
            CurrentPassword = NewPassword;
            NewPassword = NewPasswordRepeat = string.Empty;
            UnrouteSetPasswordOperationEvents();
            PasswordMessageViewModel.SetMessageData(true, ProcessType.ProcessOk, "La contraseña del dispositivo se modificó correctamente.");

            SaveCurrentDeviceData();

            SetChangePasswordPanelCommand.Execute(null);
        }

        /// <summary>
        /// Restores the status saved by SetPassword; the typed passwords are left in place so the
        /// user can retry.
        /// </summary>
        private void OnSetPasswordOperationError(object sender, CommunicationExceptionEventArgs e)
        {
            DeviceItem.Status = _statusBeforePasswordChange;
            UnrouteSetPasswordOperationEvents();
            PasswordMessageViewModel.SetMessageData(true, ProcessType.ProcessError, e.Exception.Message);
        }

        /// <summary>
        /// Attached just before each request and detached by whichever handler runs, so each result
        /// reaches this view model once per request.
        /// </summary>
        private void RouteSetPasswordOperationEvents()
        {
            _operationsService.SetPasswordOperationOk += OnSetPasswordOperationOk;
            _operationsService.SetPasswordOperationError += OnSetPasswordOperationError;
        }

        private void UnrouteSetPasswordOperationEvents()
        {
            _operationsService.SetPasswordOperationOk -= OnSetPasswordOperationOk;
            _operationsService.SetPasswordOperationError -= OnSetPasswordOperationError;
        }

        private void OnSetFechaOperationOk(object sender, EventArgs e)
        {
            DeviceItem.Status = DeviceStatus.Connected;
            SetFechaCommand.RaiseCanExecuteChanged();
            UnrouteSetFechaOperationEvents();
            FechaMessageViewModel.SetMessageData(true, ProcessType.ProcessOk, "La fecha del dispositivo se modificó correctamente.");
        }

        private void OnSetFechaOperationError(object sender, CommunicationExceptionEventArgs e)
        {
            // A failed date change still returns the device to Connected, unlike a failed password
            // change.
            DeviceItem.Status = DeviceStatus.Connected;
            SetFechaCommand.RaiseCanExecuteChanged();
            UnrouteSetFechaOperationEvents();
            FechaMessageViewModel.SetMessageData(true, ProcessType.ProcessError, e.Exception.Message);
        }

        private void RouteSetFechaOperationEvents()
        {
            _operationsService.SetFechaOperationOk += OnSetFechaOperationOk;
            _operationsService.SetFechaOperationError += OnSetFechaOperationError;
        }

        private void UnrouteSetFechaOperationEvents()
        {
            _operationsService.SetFechaOperationOk -= OnSetFechaOperationOk;
            _operationsService.SetFechaOperationError -= OnSetFechaOperationError;
        }

        private void OnSetDeviceConfigurationOperationOk(object sender, EventArgs e)
        {
            DeviceItem.Status = DeviceStatus.Connected;
            SetDeviceConfigurationCommand.RaiseCanExecuteChanged();
            UnrouteSetDeviceConfigurationOperationEvents();
            ConfiguracionMessageViewModel.SetMessageData(true, ProcessType.ProcessOk, "La configuración de canales del dispositivo se modificó correctamente.");
        }

        private void OnSetDeviceConfigurationOperationError(object sender, CommunicationExceptionEventArgs e)
        {
            // As with the date, a failed configuration returns the status to Connected.
            DeviceItem.Status = DeviceStatus.Connected;
            SetDeviceConfigurationCommand.RaiseCanExecuteChanged();
            UnrouteSetDeviceConfigurationOperationEvents();
            ConfiguracionMessageViewModel.SetMessageData(true, ProcessType.ProcessError, e.Exception.Message);
        }

        private void RouteSetDeviceConfigurationOperationEvents()
        {
            _operationsService.SetDeviceConfigurationOperationOk += OnSetDeviceConfigurationOperationOk;
            _operationsService.SetDeviceConfigurationOperationError += OnSetDeviceConfigurationOperationError;
        }

        private void UnrouteSetDeviceConfigurationOperationEvents()
        {
            _operationsService.SetDeviceConfigurationOperationOk -= OnSetDeviceConfigurationOperationOk;
            _operationsService.SetDeviceConfigurationOperationError -= OnSetDeviceConfigurationOperationError;
        }

        /// <summary>
        /// Any Status change, whether made by an operation here or elsewhere, updates the
        /// communication editors and re-evaluates all six commands, because each CanExecute reads
        /// the status.
        /// </summary>
        private void OnDeviceItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status"))
            {
                DeviceCommunicationDataEditorsEnabled = DeviceItem.Status == DeviceStatus.Connected;
                SetPasswordCommand.RaiseCanExecuteChanged();
                SetChangePasswordPanelCommand.RaiseCanExecuteChanged();
                SetFechaCommand.RaiseCanExecuteChanged();
                SetFechaActualCommand.RaiseCanExecuteChanged();
                SaveDataCommand.RaiseCanExecuteChanged();
                SetDeviceConfigurationCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// With no device, the editors are blanked and disabled; otherwise they are copied from
        /// DeviceItem.Device. In both cases the date and new-password fields are then cleared, so
        /// they never carry over between devices, and every command is re-evaluated for the new
        /// selection.
        /// </summary>
        private void LoadCurrentDeviceData()
        {
            if (_deviceItem == null)
            {
                NumeroSerie = VersionHardware = VersionSoftware = Descripcion = CurrentPassword = string.Empty;
                IsEmisorCanal1Enabled = IsEmisorCanal2Enabled = IsEmisorCanal3Enabled = IsEmisorCanal4Enabled = IsTagCanal1Enabled = false;
                DeviceDataEditorsEnabled = false;
                DeviceCommunicationDataEditorsEnabled = false;
            }
            else
            {
                DeviceDataEditorsEnabled = true;
                DeviceCommunicationDataEditorsEnabled = DeviceItem.Status == DeviceStatus.Connected;
                NumeroSerie = DeviceItem.Device.NumeroSerie;
                VersionHardware = DeviceItem.Device.VersionHardware;
                VersionSoftware = DeviceItem.Device.VersionSoftware;
                Descripcion = DeviceItem.Device.Descripcion;
                CurrentPassword = DeviceItem.Device.Credenciales;
                IsEmisorCanal1Enabled = DeviceItem.Device.IsEmisorCanal1Enabled;
                IsEmisorCanal2Enabled = DeviceItem.Device.IsEmisorCanal2Enabled;
                IsEmisorCanal3Enabled = DeviceItem.Device.IsEmisorCanal3Enabled;
                IsEmisorCanal4Enabled = DeviceItem.Device.IsEmisorCanal4Enabled;
                IsTagCanal1Enabled = DeviceItem.Device.IsTagCanal1Enabled;
            }

            ManualDateTime = default(DateTime?);
            NewPassword = NewPasswordRepeat = string.Empty;

            SetPasswordCommand.RaiseCanExecuteChanged();
            SetChangePasswordPanelCommand.RaiseCanExecuteChanged();
            SetFechaCommand.RaiseCanExecuteChanged();
            SetFechaActualCommand.RaiseCanExecuteChanged();
            SaveDataCommand.RaiseCanExecuteChanged();
            SetDeviceConfigurationCommand.RaiseCanExecuteChanged();
        }

        private void SaveCurrentDeviceData()
        {
            // Both DeviceItem and its Device entity get the description; the password and flags go
            // only to the entity.
            DeviceItem.Descripcion = Descripcion;
            DeviceItem.Device.Descripcion = Descripcion;
            DeviceItem.Device.Credenciales = CurrentPassword;
            DeviceItem.Device.IsEmisorCanal1Enabled = IsEmisorCanal1Enabled;
            DeviceItem.Device.IsEmisorCanal2Enabled = IsEmisorCanal2Enabled;
            DeviceItem.Device.IsEmisorCanal3Enabled = IsEmisorCanal3Enabled;
            DeviceItem.Device.IsEmisorCanal4Enabled = IsEmisorCanal4Enabled;
            DeviceItem.Device.IsTagCanal1Enabled = IsTagCanal1Enabled;

            // The lookup queries the Devices set by serial number. A device whose serial has no
            // stored row is added, so SaveChanges inserts it; otherwise nothing is added and
            // SaveChanges writes the changes the context already tracks.
            if (ServiceLocator.DatabaseContext.Devices.FirstOrDefault(d => d.NumeroSerie == DeviceItem.Device.NumeroSerie) == null)
            {
                ServiceLocator.DatabaseContext.Devices.Add(DeviceItem.Device);
            }

            ServiceLocator.DatabaseContext.SaveChanges();

            // Saving ends the ConfigurationPending state; the Status change then re-enables the
            // Connected-only commands through OnDeviceItemPropertyChanged.
            if (DeviceItem.Status == DeviceStatus.ConfigurationPending)
            {
                DeviceItem.Status = DeviceStatus.Connected;
            }
        }

        private void OnDeviceDataServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedDeviceItem"))
            {
                // The service's selection drives this view model, and assigning it runs the
                // DeviceItem setter, which reloads the editors.
                DeviceItem = ((DeviceDataService)sender).SelectedDeviceItem;
            }
        }
    }
}
