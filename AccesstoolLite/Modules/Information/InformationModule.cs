/*
 * A Prism module that registers the information views with the Unity container and puts them into
 * two named regions. The about view is registered by name and created by type. The update-download
 * view is registered as one ready-made instance with its own view model, so the container hands
 * out that same object for its type.
 */
using AccesstoolLite.Modules.Information.ViewModels;
using AccesstoolLite.Modules.Information.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace AccesstoolLite.Modules.Information
{
    public class InformationModule : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;

        public InformationModule(IRegionManager regionManager, IUnityContainer container)
        {
            _regionManager = regionManager;
            _container = container;
        }

        #region IModule Members

        public void Initialize()
        {
            // Registering AboutView under object with the name "AboutView" lets code resolve it by
            // that string name.
            _container.RegisterType<object, AboutView>("AboutView");
            // The view and its view model are created here, when the module initializes, rather
            // than when the region first shows the view.
            _container.RegisterInstance(new UpdateDownloadView(new UpdateDownloadViewModel()));

            _regionManager.RegisterViewWithRegion("MainApplicationContainer", typeof(AboutView));
            _regionManager.RegisterViewWithRegion("UpdateDownloadContainer", typeof(UpdateDownloadView));
        }

        #endregion
    }
}
