/*
 * Registers an EasyKoolMeasurementImport as the IMeasurementImport service in an Autofac
 * container, and logs an info message when the module loads.
 */
using Autofac;
using Common.Logging;
using Obbera.Modules.EasyKool;
using Obbera.Modules.Interfaces;

namespace Obbera.Modules.EasyKool
{
    public class CoreMeasurmentImportEasyKoolModule : Module
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            Log.Info(m => m("CoreMeasurmentImportEasyKoolModule::Load"));

            // Autofac's default lifetime runs this lambda on every resolve, so each consumer gets
            // its own new importer.
            builder.Register<IMeasurementImport>(c => new EasyKoolMeasurementImport());
        }
    }
}
