/*
 * Backs the About panel. It exposes the version and release date, runs an update check and reports
 * progress through a process type, a visibility and a message. CheckForUpdates creates an
 * UpdateCheckOperation, routes its events to this instance and enqueues it with the command
 * manager. One of two event listeners then unroutes the events, clears the running flag, and
 * either offers a newer version for download or shows the error. IsUpdateCheckOperationRunning
 * blocks overlapping checks and drives whether the check command can execute.
 */
using System;
using System.Diagnostics;
using System.Windows;
using AccesstoolLite.Modules.Generics.Model;
using AccesstoolLite.Modules.Information.Views;
using AccesstoolLite.Private;
using CommandManager;
using EventManager;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Logger;
using Microsoft.Practices.Unity;
using FENRINEX.ApplicationUpdateChecker;

namespace AccesstoolLite.Modules.Information.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        #region Fields

        private readonly ApplicationInfo _applicationInfo;
        private readonly IUnityContainer _container;

        /// <summary>
        /// A new operation replaces this on every check. The listeners unroute whichever instance
        /// is current, so only one check may be routed at a time.
        /// </summary>
        private UpdateCheckOperation _updateCheckOperation;
        private bool _isUpdateCheckOperationRunning;
        /// <summary>
        /// Set per check. When it is false, an error is still stored in the message but kept
        /// hidden.
        /// </summary>
        private bool _notifyErrors;

        private ProcessType _currentProcessType;
        private Visibility _processMessageVisibility;
        private string _processMessage;

        #endregion

        #region Properties

        public Version ApplicationVersion
        {
            get { return _applicationInfo.Version; }
        }

        public DateTime ApplicationReleaseDate
        {
            get { return _applicationInfo.ReleaseDate; }
        }

        public bool IsUpdateCheckOperationRunning
        {
            get { return _isUpdateCheckOperationRunning; }
            set
            {
                if (_isUpdateCheckOperationRunning == value) return;

                _isUpdateCheckOperationRunning = value;
                // The setter raises CanExecuteChanged rather than PropertyChanged, so the check
                // command enables or disables together with the flag.
                CheckForUpdatesCommand.RaiseCanExecuteChanged();
            }
        }

        public ProcessType CurrentProcessType
        {
            get { return _currentProcessType; }
            set
            {
                if (_currentProcessType == value) return;

                _currentProcessType = value;
                RaisePropertyChanged("CurrentProcessType");
            }
        }

        public Visibility ProcessMessageVisibility
        {
            get { return _processMessageVisibility; }
            set
            {
                if (_processMessageVisibility == value) return;

                _processMessageVisibility = value;
                RaisePropertyChanged("ProcessMessageVisibility");
            }
        }

        public string ProcessMessage
        {
            get { return _processMessage; }
            set
            {
                if (_processMessage == value) return;

                _processMessage = value;
                RaisePropertyChanged("ProcessMessage");
            }
        }

        #endregion

        #region Commands

        public RelayCommand CheckForUpdatesCommand { get; set; }
        public RelayCommand GoToBelritixWebCommand { get; set; }

        #endregion

        #region Constructor

        public AboutViewModel(IUnityContainer container)
        {
            // False equals the default, so the setter returns early and never reaches
            // CheckForUpdatesCommand, which is still null at this point.
            IsUpdateCheckOperationRunning = false;
            // The backing fields are set directly so that no PropertyChanged fires during
            // construction.
            _currentProcessType = ProcessType.None;
            _processMessageVisibility = Visibility.Collapsed;
            _processMessage = string.Empty;

            _notifyErrors = true;
            _container = container;
            _applicationInfo = ApplicationInfo.GetCurrentApplicationInfo();

            // CanExecute reads the running flag, so the command stays disabled while a check is in
            // progress.
            CheckForUpdatesCommand = new RelayCommand(CheckForUpdates, () => !IsUpdateCheckOperationRunning);
            GoToBelritixWebCommand = new RelayCommand(GoToBelritixWeb);
        }

        #endregion

        #region Event Listeners

        [EventListener(UpdateCheckOperation.EVENT_CONTEXT_NAME, UpdateCheckOperation.EVENT_CHECK_FINISHED)]
        void OnUpdateCheckOperationFinished(object data)
        {
            // The events are unrouted first, so this instance stops hearing from the finished
            // operation before any dialog is shown.
            _updateCheckOperation.UnrouteEvents(this);
            IsUpdateCheckOperationRunning = false;
            SetProcessMessageData(ProcessType.None, Visibility.Collapsed, string.Empty);

            var dataMessage = (VersionInfoMessage) data;

            // When the latest version is not newer, for example 1.2 against a current 1.2, the
            // method returns without prompting.
            if (dataMessage.VersionInfo.LatestVersion <= _applicationInfo.Version)
                return;

            if (MessageBox.Show(string.Format("Existe una nueva versión de la aplicación disponible ({0}). ¿Desea descargarla e instalarla ahora?", dataMessage.VersionInfo.LatestVersion),
                                string.Empty, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // The download view comes from the container, and its DataContext must be an
            // UpdateDownloadViewModel or the cast throws.
            var updateDownloadView = _container.Resolve<UpdateDownloadView>();
            var updateDownloadViewModel = (UpdateDownloadViewModel)updateDownloadView.DataContext;

            updateDownloadViewModel.IsVisible = true;
            updateDownloadViewModel.DownloadUpdate(dataMessage.VersionInfo.InstallerUrl);
        }

        [EventListener(UpdateCheckOperation.EVENT_CONTEXT_NAME, UpdateCheckOperation.EVENT_CHECK_ERROR)]
        void OnUpdateCheckOperationError(object data)
        {
            _updateCheckOperation.UnrouteEvents(this);
            IsUpdateCheckOperationRunning = false;

            var dataMessage = (ExceptionMessage) data;

            // The error type and message are always recorded, and _notifyErrors decides only
            // whether they are shown.
            SetProcessMessageData(ProcessType.ProcessError,
                                  _notifyErrors ? Visibility.Visible : Visibility.Collapsed,
                                  dataMessage.Exception.Message);
        }

        #endregion

        #region Methods

        public void CheckForUpdates(bool notifyErrors)
        {
            // A call made while a check is running is ignored, which keeps one operation and one
            // event route.
            if (IsUpdateCheckOperationRunning)
                return;

            IsUpdateCheckOperationRunning = true;
            SetProcessMessageData(ProcessType.ProcessWorkingActivity, Visibility.Visible,
                                  "Comprobando actualizaciones disponibles");
            _notifyErrors = notifyErrors;

            _updateCheckOperation = new UpdateCheckOperation(ApplicationInfo.LATEST_VERSION_INFO_URL);
            _updateCheckOperation.RouteEvents(this);
            CommandManager.CommandManager.Instance.EnqueueCommand(_updateCheckOperation, this);
        }

        /// <summary>
        /// This parameterless form serves the command, so a check started from the UI always shows
        /// errors.
        /// </summary>
        void CheckForUpdates()
        {
            CheckForUpdates(true);
        }

        private void GoToBelritixWeb()
        {
            try
            {
                // Failures to launch the URL are logged and caught here, so this command does not
                // throw to its caller.
                Process.Start(ApplicationInfo.BELRITIX_WEB_URL);
            }
            catch (Exception ex)
            {
                ServiceLocator.LogManager.GetDefaultLogger().Log(new LogEntry(LogAction.Error,
                    "Excepción al abrir la página Web en panel About.", ex));
            }
        }

        /// <summary>
        /// Sets all three display properties together, and each one raises PropertyChanged only
        /// when its value actually changes.
        /// </summary>
        private void SetProcessMessageData(ProcessType processType, Visibility visibility, string message)
        {
            CurrentProcessType = processType;
            ProcessMessageVisibility = visibility;
            ProcessMessage = message;
        }

        #endregion
    }
}
