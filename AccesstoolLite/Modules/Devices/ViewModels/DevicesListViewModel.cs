/*
 * Keeps the on-screen device list in step with the database and with device detection. The list
 * starts as every stored device, each shown as Offline. Each detection pass, whether started by
 * the command or by the automatic timer, first marks the listed devices as updating. Each detected
 * device then updates its existing entry or adds a new one. When the pass finishes, any device
 * still marked as updating was not found. It goes Offline if it is stored in the database and is
 * removed from the list if it is not. Whether the list and the update command are enabled follows
 * the operation service's running flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AccesstoolLite.Database.Model;
using AccesstoolLite.Modules.Devices.Models;
using AccesstoolLite.Modules.Devices.Services;
using AccesstoolLite.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AccesstoolLite.Communication.EventArgs;
using AccesstoolLite.Communication.Operations.GetDeviceInfo;

namespace AccesstoolLite.Modules.Devices.ViewModels
{
    public class DevicesListViewModel : ViewModelBase
    {
        private readonly OperationsServiceLayer _operationsService;
        private readonly DeviceDataService _deviceDataService;

        /// <summary>
        /// The selection is held in DeviceDataService rather than in this view model. Setting the
        /// same item again raises no notification.
        /// </summary>
        public DeviceItem SelectedDeviceItem
        {
            get { return _deviceDataService.SelectedDeviceItem; }
            set
            {
                if (value == _deviceDataService.SelectedDeviceItem)
                    return;

                _deviceDataService.SelectedDeviceItem = value;
                RaisePropertyChanged("SelectedDeviceItem");
            }
        }

        /// <summary>
        /// This is a computed value, so the view only refreshes it when OnAnyServicePropertyChanged
        /// raises the notification.
        /// </summary>
        public bool IsDeviceListEnabled
        {
            get { return !(_operationsService.IsAnyOperationRunning); }
        }

        public ObservableCollection<DeviceItem> Devices { get; set; }

        public DevicesListViewModel(DeviceDataService deviceDataService, OperationsServiceLayer operationsService)
        {
            _deviceDataService = deviceDataService;
            _operationsService = operationsService;

            Devices = new ObservableCollection<DeviceItem>();
            // The stored devices are loaded before detection starts, so detected devices can match
            // existing entries by serial number.
            LoadDevicesFromDatabase();

            InitializeCommands();

            // The handlers are attached before automatic updates and the first detection start, so
            // no detection or finish event is missed.
            _operationsService.PropertyChanged += OnAnyServicePropertyChanged;

            _operationsService.GetConnectedDevicesOperationDetected += OnDeviceDetected;
            _operationsService.GetConnectedDevicesOperationFinished += OnGetConnectedDevicesOperationFinished;
            _operationsService.UpdateDeviceTimerFired += OnUpdateDeviceTimerFired;

            _operationsService.StartAutomaticDevicesUpdate();

            _operationsService.GetConnectedDevices();
        }

        public RelayCommand UpdateDevicesCommand { get; set; }

        private void InitializeCommands()
        {
            // The command is disabled while a detection pass runs. OnAnyServicePropertyChanged
            // refreshes this state.
            UpdateDevicesCommand = new RelayCommand(UpdateDevices, () => !_operationsService.IsDeviceDetectionRunning);
        }

        /// <summary>
        /// Marca los dispositivos como "Actualizando..."
        /// </summary>
        private void UpdateDevices()
        {
            // Devices with an operation running are not marked. The finish handler therefore never
            // sets them Offline or removes them.
            foreach (var device in Devices.Where(device => device.Status != DeviceStatus.OperationRunning))
            {
                device.IsUpdatingStatus = true;
            }

            _operationsService.GetConnectedDevices();
        }

        private void OnAnyServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDeviceDetectionRunning":
                    // Translates the service's property names into command state and this view
                    // model's own notification.
                    UpdateDevicesCommand.RaiseCanExecuteChanged();
                    break;
                case "IsAnyOperationRunning":
                    RaisePropertyChanged("IsDeviceListEnabled");
                    break;
            }
        }

        /// <summary>
        /// Al recibir la información de un dispositivo conectado (enviada por la operación GetConnectedDevices), 
        /// la carga con la información que trae y la añade a la lista si no la tenía todavía.
        /// </summary>
        private void OnDeviceDetected(object sender, FrameEventArgs<GetDeviceInfoReceiveFrame> e)
        {
            // The event manager joins the detections that arrive while one is still waiting, so
            // every frame is a device.
            foreach (var deviceInfoFrame in e.Frames)
            {
                // Devices are matched by serial number in both the list and the database, and the
                // first match is taken.
                var deviceItemDetected = (from d in Devices where d.NumeroSerie.Equals(deviceInfoFrame.NumeroSerie) select d).FirstOrDefault();
                var deviceInfoDevice = (from d in ServiceLocator.DatabaseContext.Devices where d.NumeroSerie.Equals(deviceInfoFrame.NumeroSerie) select d).FirstOrDefault();

                // A device missing from the database shows as Unregistered; a detected, registered one
                // is Connected.
                var deviceStatus = deviceInfoDevice == null ? DeviceStatus.Unregistered : DeviceStatus.Connected;

                // An existing entry is updated in place, so it stays in the list and keeps its
                // position. Its stored device record is saved after each frame.
                if (deviceItemDetected != null)
                {
                    deviceItemDetected.Status = deviceStatus;
                    deviceItemDetected.IsUpdatingStatus = false;
                    deviceItemDetected.LastConnectionDate = deviceInfoFrame.Fecha.ToString("dd/MM/yyyy HH:mm");
                    deviceItemDetected.Device.VersionHardware = deviceInfoFrame.VersionHardware.ToString(2);
                    deviceItemDetected.Device.VersionFirmware = deviceInfoFrame.VersionFirmware.ToString(2);
                    deviceItemDetected.Device.VersionBoot = deviceInfoFrame.VersionBoot.ToString(2);
                    deviceItemDetected.Device.VersionSoftware = deviceInfoFrame.VersionSoftware.ToString(2);
                    deviceItemDetected.Device.IsEmisorCanal1Enabled = deviceInfoFrame.IsEmisorCanal1Enabled;
                    deviceItemDetected.Device.IsEmisorCanal2Enabled = deviceInfoFrame.IsEmisorCanal2Enabled;
                    deviceItemDetected.Device.IsEmisorCanal3Enabled = deviceInfoFrame.IsEmisorCanal3Enabled;
                    deviceItemDetected.Device.IsEmisorCanal4Enabled = deviceInfoFrame.IsEmisorCanal4Enabled;
                    deviceItemDetected.Device.IsTagCanal1Enabled = deviceInfoFrame.IsTagCanal1Enabled;
                    ServiceLocator.DatabaseContext.SaveChanges();
                }
                else
                {
                    // A device not in the list reuses its database record if one exists. Otherwise
                    // it gets a new Device built from the frame, with empty strings and null for
                    // the values the frame does not supply.
                    if (deviceInfoDevice == null)
                        deviceInfoDevice = Device.CreateDevice(deviceInfoFrame.TipoDevice, deviceInfoFrame.NumeroSerie, deviceInfoFrame.VersionHardware, deviceInfoFrame.VersionFirmware, deviceInfoFrame.VersionBoot,
                                                               deviceInfoFrame.VersionSoftware, String.Empty, String.Empty, deviceInfoFrame.IsEmisorCanal1Enabled, deviceInfoFrame.IsEmisorCanal2Enabled, deviceInfoFrame.IsEmisorCanal3Enabled,
                                                               deviceInfoFrame.IsEmisorCanal4Enabled, deviceInfoFrame.IsTagCanal1Enabled, null);
                    Devices.Add(new DeviceItem(deviceInfoDevice, deviceStatus, deviceInfoFrame.Fecha.ToString("dd/MM/yyyy HH:mm:ss")));
                }
            }
        }

        private void OnGetConnectedDevicesOperationFinished(object sender, EventArgs e)
        {
            for (var i = 0; i < Devices.Count; i++)
            {
                var deviceItem = Devices[i];

                // Only devices still marked as updating were missed by this pass. Detected devices
                // had the mark cleared in OnDeviceDetected.
                if (!deviceItem.IsUpdatingStatus) continue;

                var isDeviceInDatabase = (from d in ServiceLocator.DatabaseContext.Devices where d.NumeroSerie.Equals(deviceItem.NumeroSerie) select d).FirstOrDefault() != null;

                if (isDeviceInDatabase)
                {
                    deviceItem.Status = DeviceStatus.Offline;
                    deviceItem.IsUpdatingStatus = false;
                }
                else
                {
                    // Removing the item moves the next one into index i, so i is stepped back to
                    // avoid skipping it. For example, removing index 2 brings the old index 3 down
                    // to 2, which the next pass then checks.
                    Devices.Remove(deviceItem);
                    i--;
                }
            }
        }

        /// <summary>
        /// The timer takes the same path as the manual command, including marking devices as
        /// updating.
        /// </summary>
        private void OnUpdateDeviceTimerFired(object sender, EventArgs e)
        {
            UpdateDevices();
        }

        private void LoadDevicesFromDatabase()
        {
            Devices.Clear();

            foreach (var device in ServiceLocator.DatabaseContext.Devices)
            {
                // Every stored device starts as Offline with the "Sin Sincronizar" label until a
                // detection pass reports it.
                Devices.Add(new DeviceItem(device, DeviceStatus.Offline, "Sin Sincronizar"));
            }
        }
    }
}
