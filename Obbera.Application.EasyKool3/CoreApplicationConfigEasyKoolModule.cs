/*
 * Autofac module which, when loaded, logs that fact and registers an ApplicationConfigEasyKool3 as
 * the container's IApplicationConfig service.
 */
namespace Obbera.Application.EasyKool3
{
    using Autofac;
    using Common.Logging;
    using Obbera.Application.Interfaces;

    public class CoreApplicationConfigEasyKoolModule : Autofac.Module
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            Log.Info(m => m("CoreApplicationConfigEasyKoolModule::Load"));

            // SingleInstance means the lambda runs at most once per container, so every resolve
            // returns the same config object.
            builder.Register<IApplicationConfig>(c =>
            {
                return new ApplicationConfigEasyKool3();
            }).SingleInstance();
        }    
    }
}
