/*
 * Autofac module that, when added to a container builder, logs its loading and binds the
 * description converter and structure description interfaces to the EasyKool implementations.
 */
using System.Reflection;
using Autofac;
using Common.Logging;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.EasyKool;

namespace Obbera.BusinessObjects.Measurement
{
    public class CoreDescriptionConverterEasyKool : Autofac.Module
    {
        // Instantiate a logger as a static member of the class.
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            Log.Info(m => m("CoreDescriptionConverterEasyKool::Load"));

            // Register services.
            builder.Register<IDescriptionConverter>(c => new DescriptionConverterEasyKool());
            builder.Register<IStructureDescription>(c => new StructureDescriptionEasyKool());
        }
    }
}
