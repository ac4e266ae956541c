/*
 * Shows the events stored for the device picked in DeviceDataService, reads new ones from the
 * device, saves them, exports them to Excel and marks selected ones as deleted. Choosing a device
 * reloads the list and the HashCode table from the database. A read subscribes three handlers on
 * the operations service and starts the operation. Each received frame becomes an Evento and is
 * kept only if its HashCode is not already in the table. When the read finishes, the pending
 * events are saved in one batch; if it fails, they are rolled back. Both outcomes remove the three
 * handlers.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.EventArgs;
using AccesstoolLite.Communication.Operations.GetEventos;
using AccesstoolLite.Database.Data;
using AccesstoolLite.Database.Model;
using AccesstoolLite.Documents.Excel;
using AccesstoolLite.Modules.Devices.Models;
using AccesstoolLite.Modules.Devices.Services;
using AccesstoolLite.Modules.Generics.Model;
using AccesstoolLite.Modules.Generics.ViewModels;
using AccesstoolLite.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SerialPort;

#endregion

namespace AccesstoolLite.Modules.Devices.ViewModels
{
    public class DeviceEventosViewModel : ViewModelBase
    {
        #region Private Fields

        private readonly OperationsServiceLayer _operationsService;

        private readonly DeviceDataService _deviceDataService;

        /// <summary>
        /// Guardaremos aqui todos los eventos que tenemos el dispositivo seleccionado, de tal forma que comparemos el origen y destino de los eventos
        /// y así mismo los que seleccionemos para guardar, podamos sacarlos
        /// </summary>
        private readonly Hashtable _eventosHashTable;

        /// <summary>
        /// En este listado almacenaremos todos los eventos que vayamos obteniendo a media que no existan en el hashtable, de tal forma que una
        /// vez termine el proceso de obtener los eventos, guardemos estos en bloque, ya que ir guardandose uno a uno es muy ineficiente
        /// </summary>
        private readonly List<Evento> _eventosToSave = new List<Evento>();

        private ProcessMessageViewModel _readEventosMessageViewModel;

        private DeviceItem _deviceItem;

        #endregion

        #region Constructors and Destructors

        public DeviceEventosViewModel(DeviceDataService deviceDataService, OperationsServiceLayer operationsService)
        {
            _deviceDataService = deviceDataService;
            _deviceDataService.PropertyChanged += OnDeviceDataServicePropertyChanged;

            _operationsService = operationsService;
            _operationsService.PropertyChanged += OnAnyServicePropertyChanged;

            ReadEventosMessageViewModel = new ProcessMessageViewModel();

            // The field is already null here, so the setter's equality check returns at once. No
            // load runs, and the commands, which are not yet created, are not touched. Setting a
            // non-null device before InitializeCommands would fail at RaiseCanExecuteChanged.
            DeviceItem = null;
            Eventos = new ObservableCollection<EventoItem>();
            SelectedEventos = new ObservableCollection<EventoItem>();
            _eventosHashTable = new Hashtable();

            InitializeCommands();
        }

        #endregion

        #region Events Handler

        public event EventHandler ItemAdded;

        #endregion

        #region Public Properties

        public DeviceItem DeviceItem
        {
            get
            {
                return _deviceItem;
            }
            set
            {
                // The check compares references, so choosing the same DeviceItem again does not
                // reload its events.
                if (_deviceItem == value)
                {
                    return;
                }

                _deviceItem = value;
                RaisePropertyChanged("DeviceItem");

                RaisePropertyChanged("UltimaSincronizacionEventos");

                // Rebuilds Eventos and the HashCode table from the database, dropping what was
                // shown for the previous device.
                LoadEventosFromDevice();

                // All three CanExecute predicates depend on _deviceItem, so the buttons are
                // queried again on each change of device.
                GetEventosFromDeviceCommand.RaiseCanExecuteChanged();
                ExportEventosToExcelCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<EventoItem> Eventos { get; set; }

        public ObservableCollection<EventoItem> SelectedEventos { get; set; }

        public string UltimaSincronizacionEventos
        {
            get
            {
                // With no device the text is empty. A device that was never synced gets the fixed
                // message. Otherwise the time is formatted as day/month/year with a 24-hour clock.
                if (DeviceItem == null)
                {
                    return string.Empty;
                }

                return DeviceItem.Device.UltimaSincronizacionEventos == null
                    ? "No se han sincronizado los eventos del Dispositivo en ninguna ocasión"
                    : string.Format(
                        "Se sincronizaron los eventos por última vez el {0}.",
                        DeviceItem.Device.UltimaSincronizacionEventos.Value.ToString("dd/MM/yyyy HH:mm:ss"));
            }
        }

        #endregion

        #region Message View Models

        /// <summary>
        /// Esta propiedad expone el ViewModel asociado a la vista que muestra los mensajes que se producen al leer eventos del Dispositivo
        /// </summary>
        public ProcessMessageViewModel ReadEventosMessageViewModel
        {
            get
            {
                return _readEventosMessageViewModel;
            }
            set
            {
                if (_readEventosMessageViewModel == value)
                {
                    return;
                }

                _readEventosMessageViewModel = value;
                RaisePropertyChanged("ReadEventosMessageViewModel");
            }
        }

        #endregion

        #region Commands

        public RelayCommand GetEventosFromDeviceCommand { get; private set; }

        public RelayCommand ExportEventosToExcelCommand { get; private set; }

        public RelayCommand DeleteSelectedEventosCommand { get; private set; }

        /// <summary>
        /// Reading needs a Connected device. Export needs at least one Evento in the Device's own
        /// collection, not the on-screen list. Delete needs a non-empty selection.
        /// </summary>
        private void InitializeCommands()
        {
            GetEventosFromDeviceCommand = new RelayCommand(
                GetEventosFromDevice,
                () => _deviceItem != null && _deviceItem.Status == DeviceStatus.Connected);

            ExportEventosToExcelCommand = new RelayCommand(
                ExportEventosToExcel,
                () => _deviceItem != null && _deviceItem.Device.Eventos != null && _deviceItem.Device.Eventos.Count > 0);

            DeleteSelectedEventosCommand = new RelayCommand(DeleteSelectedEventos,
                                                            () => _deviceItem != null && SelectedEventos != null && SelectedEventos.Count > 0);
        }

        private void GetEventosFromDevice()
        {
            // While the status is OperationRunning, the read command's predicate is false the next
            // time it is queried.
            _deviceItem.Status = DeviceStatus.OperationRunning;
            _operationsService.IsAnyOperationRunning = true;

            _readEventosMessageViewModel.SetMessageData(
                true,
                ProcessType.ProcessWorkingProgress,
                "Leyendo los eventos del dispositivo",
                8192,
                0);

            // These handlers are added once per read and removed by the finish or error handler,
            // so each run has one set of subscriptions.
            _operationsService.GetEventosOperationDataReceived += OnGetEventosOperationDataReceived;
            _operationsService.GetEventosOperationFinished += OnGetEventosOperationFinished;
            _operationsService.GetEventosOperationError += OnGetEventosOperationError;

            // The port is looked up by the device's serial number.
            _operationsService.GetEventos(
                PortManager.Instance.GetPortByName<AccesstoolPort>(_deviceItem.Device.NumeroSerie),
                DeviceItem.Device.Credenciales);
        }

        private void ExportEventosToExcel()
        {
            // The exporter receives the Device, so it works from the device's Eventos collection
            // rather than from the view's filtered list.
            EventosExcelExporter excelExporter = new EventosExcelExporter(_deviceItem.Device);
            excelExporter.Export();
        }

        private void DeleteSelectedEventos()
        {
            // The post-decrement reads index i and then moves i back by one, so the loop's
            // increment returns to the same index. The loop therefore advances only when removing
            // the item from Eventos also drops it from SelectedEventos.
            for (int i = 0; i < SelectedEventos.Count; i++)
            {
                // The row stays in the database with IsDeleted set. LoadEventosFromDevice filters
                // out such rows, so they do not return on reload.
                SelectedEventos[i].Evento.IsDeleted = true;
                Eventos.Remove(SelectedEventos[i--]);
            }

            // One SaveChanges call writes the flags for the whole selection.
            ServiceLocator.DatabaseContext.SaveChanges();
        }

        #endregion

        #region Event Handlers

        private void OnAnyServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only this property is handled; the read command depends on the operations state.
                case "IsAnyOperationRunning":
                    {
                        GetEventosFromDeviceCommand.RaiseCanExecuteChanged();
                        break;
                    }
            }
        }

        private void OnGetEventosOperationDataReceived(object sender, FrameEventArgs<GetEventosReceiveFrame> e)
        {
            Evento evento;

            // Progress goes up for every frame, duplicate or not. For example, a frame matching an
            // event already loaded from the database adds one to progress and nothing to the list.
            // The table holds both stored events and events received earlier in this run.
            foreach (GetEventosReceiveFrame frame in e.Frames)
            {
                evento = Evento.CreateEvento(DeviceItem.Device, frame.Fecha, frame.AccesoConcedido, frame.Codigo,
                                            frame.TipoCodigo, frame.Canal);

                _readEventosMessageViewModel.ProgressCurrentValue += 1;
                if (!_eventosHashTable.Contains(evento.HashCode))
                {
                    _eventosHashTable.Add(evento.HashCode, evento);
                    _eventosToSave.Add(evento);

                    Eventos.Add(new EventoItem(evento));

                    if (ItemAdded != null)
                    {
                        // The event is raised with null arguments once for each new item added.
                        ItemAdded(this, null);
                    }
                }
            }
        }

        private void OnGetEventosOperationFinished(object sender, System.EventArgs e)
        {
            // The status returns to Connected before the save, so the device counts as available
            // again even while the batch is being written.
            _deviceItem.Status = DeviceStatus.Connected;

            _readEventosMessageViewModel.SetMessageData(
                true,
                ProcessType.ProcessWorkingActivity,
                "Guardando eventos leidos", 
                8192, 
                0);

            SaveReceivedEventos();

            _readEventosMessageViewModel.SetMessageData(
                true,
                ProcessType.ProcessOk,
                "La lectura de eventos del dispositivo concluyó correctamente", 
                8192, 
                0);

            // Removing the handlers here keeps a later read from running these handlers twice.
            _operationsService.GetEventosOperationDataReceived -= OnGetEventosOperationDataReceived;
            _operationsService.GetEventosOperationFinished -= OnGetEventosOperationFinished;
            _operationsService.GetEventosOperationError -= OnGetEventosOperationError;
        }

        private void OnGetEventosOperationError(object sender, CommunicationExceptionEventArgs e)
        {
            _deviceItem.Status = DeviceStatus.Connected;

            // Forgets the HashCodes of events read in this failed run and not yet saved, and takes
            // them off the list, so a later read can accept and show them again without
            // duplicates.
            foreach (Evento evento in _eventosToSave)
            {
                _eventosHashTable.Remove(evento.HashCode);
                // Matching is by reference to the Evento. If no item matches, FirstOrDefault gives
                // null and Remove just returns false.
                Eventos.Remove(Eventos.FirstOrDefault(item => item.Evento == evento));
            }
            _eventosToSave.Clear();

            // The error text shown is the exception's own message.
            _readEventosMessageViewModel.SetMessageData(
                true,
                ProcessType.ProcessError, 
                e.Exception.Message, 
                8192, 
                0);

            _operationsService.GetEventosOperationDataReceived -= OnGetEventosOperationDataReceived;
            _operationsService.GetEventosOperationFinished -= OnGetEventosOperationFinished;
            _operationsService.GetEventosOperationError -= OnGetEventosOperationError;
        }

        private void OnDeviceDataServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of selected device is handled. The sender is cast to
            // DeviceDataService, the only source this handler is attached to.
            if (e.PropertyName.Equals("SelectedDeviceItem"))
            {
                DeviceItem = ((DeviceDataService)sender).SelectedDeviceItem;
            }
        }

        #endregion

        #region Business Logic Methods

        private void LoadEventosFromDevice()
        {
            // The message panel is hidden, and the table and list are cleared before the null
            // check, so deselecting a device leaves an empty list.
            _readEventosMessageViewModel.IsVisible = false;

            _eventosHashTable.Clear();
            Eventos.Clear();

            if (DeviceItem == null)
            {
                return;
            }

            IQueryable<Evento> eventos = 
                from e in ServiceLocator.DatabaseContext.Eventos
                where e.Device.Id == DeviceItem.Device.Id && !e.IsDeleted
                select e;
                

            // Each stored event's HashCode goes into the table so later reads skip it.
            // Hashtable.Add throws ArgumentException if two stored events share a HashCode.
            foreach (Evento evento in eventos)
            {
                _eventosHashTable.Add(evento.HashCode, evento);
                Eventos.Add(new EventoItem(evento));
            }
        }

        private void SaveReceivedEventos()
        {
            // Change detection is off while the batch is added, so each Add does not rescan every
            // tracked entity. It is switched back on before SaveChanges, which then detects the
            // change to the device's sync time.
            ServiceLocator.DatabaseContext.Configuration.AutoDetectChangesEnabled = false;

            foreach (Evento evento in _eventosToSave)
            {
                ServiceLocator.DatabaseContext.Eventos.Add(evento);
            }

            // The list is emptied once its events are queued, so a later error rollback will not
            // touch events that have been saved.
            _eventosToSave.Clear();

            // The sync time uses local time and is refreshed on screen before the save is written.
            DeviceItem.Device.UltimaSincronizacionEventos = DateTime.Now;
            RaisePropertyChanged("UltimaSincronizacionEventos");

            ServiceLocator.DatabaseContext.Configuration.AutoDetectChangesEnabled = true;
            ServiceLocator.DatabaseContext.SaveChanges();
        }

        #endregion
    }
}
