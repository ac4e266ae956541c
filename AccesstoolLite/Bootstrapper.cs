/*
 * Starts the Prism application on a Unity container. The shell window is resolved from the
 * container by the name "ShellView", set as the WPF main window and shown. Three modules are
 * listed in a catalog built in code, and one shared OperationsServiceLayer is registered.
 */
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using AccesstoolLite.Modules.Devices;
using AccesstoolLite.Modules.Generics;
using AccesstoolLite.Modules.Information;
using AccesstoolLite.Modules.Shell.Views;
using AccesstoolLite.Services;

namespace AccesstoolLite
{
    public class Bootstrapper: UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return Container.Resolve(typeof(ShellView), "ShellView") as ShellView;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected override void ConfigureModuleCatalog()
        {
            // The cast holds because CreateModuleCatalog returns a plain ModuleCatalog.
            var moduleCatalog = (ModuleCatalog) ModuleCatalog;

            // Módulos del sistema
            moduleCatalog.AddModule(typeof (GenericModule));
            moduleCatalog.AddModule(typeof (InformationModule));
            moduleCatalog.AddModule(typeof (DevicesModule));
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Registering an instance makes every later resolve of OperationsServiceLayer return
            // this same object.
            Container.RegisterInstance(typeof(OperationsServiceLayer), new OperationsServiceLayer());
        }
    }
}
