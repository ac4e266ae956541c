/*
 * Prism module that, on initialization, registers the process-message view and view model in the
 * Unity container under string names.
 */
using AccesstoolLite.Modules.Generics.ViewModels;
using AccesstoolLite.Modules.Generics.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace AccesstoolLite.Modules.Generics
{
    public class GenericModule : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;

        public GenericModule(IRegionManager regionManager, IUnityContainer container)
        {
            this._regionManager = regionManager;
            this._container = container;
        }

        public void Initialize()
        {
            // Each type is registered against object under a name, so code that resolves by name
            // gets a new instance on every resolve, because no lifetime manager is given.
            this._container.RegisterType<object, ProcessMessageViewModel>("ProcessMessageViewModel");
            this._container.RegisterType<object, ProcessMessageView>("ProcessMessageView");
        }
    }
}
