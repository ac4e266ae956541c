/*
 * Backs the shell window with a title, a version label built from the running application's info,
 * an update check delegated to an AboutViewModel resolved from the Unity container, and a static
 * shutdown routine. The container is injected and kept only for the update check. CloseAllServices
 * touches only singletons and static members, so it needs no instance.
 */
using System;
using System.Windows;
using AccesstoolLite.Modules.Information.ViewModels;
using AccesstoolLite.Private;
using EventManager;
using GalaSoft.MvvmLight;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using SerialPort;

namespace AccesstoolLite.Modules.Shell.ViewModels
{
    public class ShellViewModel : ViewModelBase
    {
        private readonly IUnityContainer _container;
        private readonly ApplicationInfo _applicationInfo;

        /// <summary>
        /// Nombre de la aplicacion
        /// </summary>
        private string _windowName;
        public string WindowName
        {
            get { return _windowName; }
            set
            {
                // Calls Equals on the incoming value, so null throws NullReferenceException, and
                // an equal title raises no event.
                if (value.Equals(_windowName)) return;
                _windowName = value;
                RaisePropertyChanged("WindowName");
            }
        }

        /// <summary>
        /// Version de la aplicacion
        /// </summary>
        public string ApplicationVersion
        {
            get { return string.Format("V.{0}", _applicationInfo.Version.ToString(2)); }
        }


        //---------------------------------------------------------------------
        // Constructores
        //---------------------------------------------------------------------

        #region Constructores
        
        public ShellViewModel(IUnityContainer container)
        {
            WindowName = "Accesstool Lite";
            _applicationInfo = ApplicationInfo.GetCurrentApplicationInfo();
            _container = container;
        }

        #endregion


        //---------------------------------------------------------------------
        // Metodos Publicos
        //---------------------------------------------------------------------

        #region Metodos Publicos
        
        /// <summary>
        /// Checkear actualizaciones
        /// </summary>
        public void CheckForUpdatesOnStartup()
        {
            // Resolved through the container on each call, so its dependencies come from the
            // container's registrations.
            var aboutViewModel = _container.Resolve<AboutViewModel>();
            aboutViewModel.CheckForUpdates(false);
        }

        public static void CloseAllServices()
        {
            // Logs are closed first, then all ports, then the communication event manager is
            // stopped.
            ServiceLocator.LogManager.CloseAll();
            PortManager.Instance.CloseAll();
            ComunicationEventManager.Instance.Stop();
        }


        #endregion

    }
}
