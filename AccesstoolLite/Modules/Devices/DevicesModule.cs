/*
 * Prism module for the devices area. Initialize registers one shared DeviceDataService and four
 * views in Unity. It then ties each view type to a named region so Prism adds the view when that
 * region is created.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using AccesstoolLite.Modules.Devices.Services;
using AccesstoolLite.Modules.Devices.Views;

namespace AccesstoolLite.Modules.Devices
{
    public class DevicesModule : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;

        public DevicesModule(IRegionManager regionManager, IUnityContainer container)
        {
            _regionManager = regionManager;
            _container = container;
        }

        public void Initialize()
        {            
            // Servicio de acceso a Datos
            _container.RegisterInstance(new DeviceDataService());

            // Vistas implementadas            
            _container.RegisterType<object, DevicesModuleView>("DevicesModuleView");
            // Registering as object under a name lets region navigation build the view from that
            // string.
            _container.RegisterType<object, DevicesListView>("DevicesListView");
            _container.RegisterType<object, DeviceEventosView>("DeviceEventosView");
            _container.RegisterType<object, DeviceConfigurationView>("DeviceConfigurationView");

            // Agregar vistas a las regiones
            _regionManager.RegisterViewWithRegion("MainApplicationContainer", typeof(DevicesModuleView));            
            _regionManager.RegisterViewWithRegion("DevicesListContainer", typeof(DevicesListView));
            _regionManager.RegisterViewWithRegion("DeviceEventosContainer", typeof(DeviceEventosView));
            _regionManager.RegisterViewWithRegion("DeviceConfigurationContainer", typeof(DeviceConfigurationView));
        }
    }
}
