/*
 * Base for task commands whose events travel through the shared ComunicationEventManager: routing
 * subscribes a client to the context named after the operation, and unrouting removes that
 * subscription.
 */
using CommandManager;
using EventManager;

namespace AccesstoolLite.Communication
{
    public abstract class BaseOperation: TaskCommand
    {
        protected BaseOperation(string name)
            : base(name)
        {
        }

        protected BaseOperation(string name, System.Threading.Tasks.TaskCreationOptions options)
            : base(name, options)
        {
        }

        public override void RouteEvents(object client)
        {
            ComunicationEventManager.Instance.SubscribeContext(Name, client);
        }

        public override void UnrouteEvents(object client)
        {
            ComunicationEventManager.Instance.UnsubscribeContext(Name, client);
        }
    }
}
