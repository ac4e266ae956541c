/*
 * Backs the update-download dialog. DownloadUpdate marks a download as running and enqueues an
 * ApplicationUpdate download operation on the CommandManager queue. Listeners for that operation's
 * progress, finished and error topics then update the shared ProcessMessageViewModel and two state
 * flags. The running flag gates the cancel command and the success flag gates the install command.
 * Install launches the downloaded installer and shuts the application down, while Close only hides
 * the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using AccesstoolLite.Modules.Generics.Model;
using AccesstoolLite.Modules.Generics.ViewModels;
using AccesstoolLite.Private;
using CommandManager;
using EventManager;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Logger;
using FENRINEX.ApplicationUpdateChecker;

namespace AccesstoolLite.Modules.Information.ViewModels
{
    public class UpdateDownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared progress and message display that every listener and command writes to. It is
        /// created in the constructor.
        /// </summary>
        private ProcessMessageViewModel _downloadMessageViewModel;
        /// <summary>
        /// Taken from the finished message. InstallUpdate starts whatever path it holds.
        /// </summary>
        private string _installerDownloadPath;

        #region Propiedades

        private bool _isUpdateDownloadOperationRunning;
        /// <summary>
        /// The setter notifies only CancelDownloadCommand, not bindings to this property.
        /// </summary>
        public bool IsUpdateDownloadOperationRunning
        {
            get { return _isUpdateDownloadOperationRunning; }
            set
            {
                if (_isUpdateDownloadOperationRunning == value)
                {
                    return;
                }

                _isUpdateDownloadOperationRunning = value;

                CancelDownloadCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isUpdateDownloadCorrect;
        /// <summary>
        /// The setter notifies only InstallUpdateCommand, not bindings to this property.
        /// </summary>
        public bool IsUpdateDownloadCorrect
        {
            get { return _isUpdateDownloadCorrect; }
            set
            {
                if (_isUpdateDownloadCorrect == value)
                {
                    return;
                }

                _isUpdateDownloadCorrect = value;

                InstallUpdateCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        public ProcessMessageViewModel DownloadMessageViewModel
        {
            get { return _downloadMessageViewModel; }
            set
            {
                if (_downloadMessageViewModel == value)
                {
                    return;
                }

                _downloadMessageViewModel = value;
                RaisePropertyChanged("DownloadMessageViewModel");
            }
        }

        #endregion

        public UpdateDownloadViewModel()
        {
            // Both flags start false, so cancel and install start disabled.
            _isUpdateDownloadOperationRunning = false;
            _isUpdateDownloadCorrect = false;
            DownloadMessageViewModel = new ProcessMessageViewModel();
            InitializeCommands();
        }

        #region Comandos

        public RelayCommand CancelDownloadCommand { get; set; }
        public RelayCommand InstallUpdateCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }

        private void InitializeCommands()
        {
            // The CanExecute predicates read the flags, whose setters raise CanExecuteChanged so
            // bound buttons re-evaluate.
            CancelDownloadCommand = new RelayCommand(CancelDownload, () => IsUpdateDownloadOperationRunning);
            InstallUpdateCommand = new RelayCommand(InstallUpdate, () => IsUpdateDownloadCorrect);
            CloseCommand = new RelayCommand(Close);
        }

        private void CancelDownload()
        {
            if (IsUpdateDownloadOperationRunning)
            {
                // This only requests cancellation. The running flag is cleared later, when the
                // finished or error listener fires.
                ApplicationUpdate.Instance.CancelCurrentDownload();
            }
        }

        private void InstallUpdate()
        {
            try
            {
                // If starting the installer throws, Shutdown is skipped, the app stays open and
                // the error is shown in the message view.
                Process.Start(_installerDownloadPath);
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error, "Error al instalar la actualización", e));
                _downloadMessageViewModel.SetMessageData(true, ProcessType.ProcessError, e.Message);
            }
        }

        private void Close()
        {
            IsVisible = false;
        }

        #endregion

        #region Event Manager

        [EventListener(UpdateDownloadOperation.EVENT_CONTEXT_NAME, UpdateDownloadOperation.EVENT_DOWNLOAD_FINISHED)]
        private void OnUpdateDownloadOperationFinished(object data)
        {
            var message = (DownloadPathMessage)data;
            if (message == null)
            {
                return;
            }

            // Resets the bar to 0 of 1 so it no longer shows the last download fraction.
            _downloadMessageViewModel.ProgressCurrentValue = 0;
            _downloadMessageViewModel.ProgressMaxValue = 1;
            IsUpdateDownloadOperationRunning = false;

            // DownloadEnded false is reported as a cancelled download and leaves install disabled.
            IsUpdateDownloadCorrect = message.DownloadEnded;

            _installerDownloadPath = message.InstallerDownloadPath;

            if (IsUpdateDownloadCorrect)
            {
                _downloadMessageViewModel.SetMessageData(true, ProcessType.ProcessOk, "El archivo se descargó con éxito");
            }
            else
            {
                _downloadMessageViewModel.SetMessageData(true, ProcessType.ProcessWarning, "Se canceló la descarga durante el proceso");
            }
        }

        [EventListener(UpdateDownloadOperation.EVENT_CONTEXT_NAME, UpdateDownloadOperation.EVENT_DOWNLOAD_PROGRESS_UPDATE)]
        private void OnUpdateDownloadOperationProgressUpdate(object data)
        {
            var message = (DownloadProgressMessage)data;

            // The maximum is assigned before the current value, so moving from 0 of 1 to 512 of
            // 2048 never pairs 512 with the old maximum of 1.
            _downloadMessageViewModel.ProgressMaxValue = message.MaxValue;
            _downloadMessageViewModel.ProgressCurrentValue = message.CurrentValue;
        }

        [EventListener(UpdateDownloadOperation.EVENT_CONTEXT_NAME, UpdateDownloadOperation.EVENT_DOWNLOAD_ERROR)]
        private void OnUpdateDownloadOperationError(object data)
        {
            var message = (ExceptionMessage)data;
            // Only the running flag is cleared. IsUpdateDownloadCorrect stays false from
            // DownloadUpdate, so install remains disabled.
            IsUpdateDownloadOperationRunning = false;
            _downloadMessageViewModel.SetMessageData(true, ProcessType.ProcessError, message.Exception.Message);
        }

        #endregion

        public void DownloadUpdate(string installerUrl)
        {
            // A call while a download is running is ignored, so at most one download runs per
            // dialog.
            if (IsUpdateDownloadOperationRunning)
            {
                return;
            }

            IsUpdateDownloadOperationRunning = true;
            IsUpdateDownloadCorrect = false;

            _downloadMessageViewModel.SetMessageData(true, ProcessType.ProcessWorkingProgress, "Descargando el archivo de actualización de la aplicación");
            // The queued operation runs later, and its results reach this view model only through
            // the listeners above.
            CommandManager.CommandManager.Instance.EnqueueCommand(ApplicationUpdate.Instance.GetNewDownloadOperation(installerUrl, this), this);
        }
    }
}
