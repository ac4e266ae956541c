using Autofac;
using Common.Logging;
using Obbera.Modules.Interfaces;

namespace Obbera.Modules.Refrigerants.Module
{
    public class CoreRefrigerantsModule  : Autofac.Module
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            // The lambda only builds the message when Info is enabled.
            Log.Info(m => m("CoreRefrigerantsModule::Load"));

            // Both pages share the name "Obbera.ObberaPage", so resolving that name returns
            // only the last one, while asking for all of them returns both pages.
            builder.Register<IObberaPage>(c => new RefrigerantConsumptionViewModel(c.Resolve<IArchiveExplorer>())).Named<IObberaPage>("Obbera.ObberaPage");
            builder.Register<IObberaPage>(c => new RefrigerantStockListViewModel()).Named<IObberaPage>("Obbera.ObberaPage");
        }
    }
}
