/*
 * Wraps UpdateCheck as a TaskCommand. Run performs the check and posts exactly one message: either
 * the parsed VersionInfo under the finished topic, or the stored exception under the error topic.
 * Clients receive these messages by routing themselves to the command's event context.
 */
using CommandManager;
using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class UpdateCheckOperation : TaskCommand
    {
        public const string EVENT_CONTEXT_NAME = "UpdateCheckOperation";
        public const string EVENT_CHECK_FINISHED = "UpdateCheckOperationFinished";
        public const string EVENT_CHECK_ERROR = "UpdateCheckOperationError";

        private readonly UpdateCheck _updateCheck;

        public UpdateCheckOperation(string latestVersionInfoUrl)
            : base(EVENT_CONTEXT_NAME)
        {
            _updateCheck = new UpdateCheck(latestVersionInfoUrl);
        }

        protected override void Run()
        {
            _updateCheck.CheckForUpdate();

            // The check stores failures instead of throwing them, so this test decides which
            // message is sent.
            if (_updateCheck.Exception == null)
            {
                ComunicationEventManager.Instance.PostMessage(new VersionInfoMessage(EVENT_CHECK_FINISHED, _updateCheck.VersionInfo));
            }
            else
            {
                ComunicationEventManager.Instance.PostMessage(new ExceptionMessage(EVENT_CHECK_ERROR, _updateCheck.Exception));
            }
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
