/*
 * Autofac module which, when loaded, logs that fact and binds IPersistencyManager to
 * PcPersistencyManager, so consumers of the archive interface receive this implementation.
 */
namespace Obbera.Application.EasyKool3.Module
{
    using Autofac;
    using Common.Logging;
    using Obbera.Framework.Archive.DA.Interfaces;
    using Obbera.Modules.EasyKool;

    public class CorePersistencyManagerEasyKoolModule : Autofac.Module
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            Log.Info(m => m("CorePersistencyManagerEasyKoolModule::Load"));

            // With SingleInstance, the first resolve creates one PcPersistencyManager, and every
            // later resolve from the container shares it and any state it holds.
            builder.Register<IPersistencyManager>(c =>
            {
                return new PcPersistencyManager();
            }).SingleInstance();
        }    
    }
}
