/*
 * Runs an UpdateDownload to the default temp-folder target as a TaskCommand and turns its outcome
 * into event messages. It posts progress for each chunk, then either a finished message with the
 * installer path and whether the download completed, or an error message with the exception.
 * CancelDownload can be called while Run is in progress to stop the download early.
 */
using System.Security;
using CommandManager;
using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class UpdateDownloadOperation : TaskCommand
    {
        public const string EVENT_CONTEXT_NAME = "UpdateDownloadOperation";
        public const string EVENT_DOWNLOAD_PROGRESS_UPDATE = "UpdateDownloadOperationProgressUpdate";
        public const string EVENT_DOWNLOAD_FINISHED = "UpdateDownloadOperationFinished";
        public const string EVENT_DOWNLOAD_ERROR = "UpdateDownloadOperationError";

        private readonly UpdateDownload _updateDownload;
        /// <summary>
        /// Volatile because CancelDownload and Run run on different threads.
        /// </summary>
        private volatile bool _downloadCancelled;

        public UpdateDownloadOperation(string installerUrl, string user, SecureString password)
            : base(EVENT_CONTEXT_NAME)
        {
            _downloadCancelled = false;
            _updateDownload = new UpdateDownload(installerUrl, user, password, DownloadProgressUpdatedCallback);
        }

        protected override void Run()
        {
            _updateDownload.DownloadLatestVersion();

            if (_updateDownload.Exception == null)
            {
                // A cancelled download has no exception, so it is reported here as finished with
                // DownloadEnded false.
                ComunicationEventManager.Instance.PostMessage(new DownloadPathMessage(EVENT_DOWNLOAD_FINISHED, _updateDownload.InstallerDownloadPath, !_downloadCancelled));
            }
            else
            {
                ComunicationEventManager.Instance.PostMessage(new ExceptionMessage(EVENT_DOWNLOAD_ERROR, _updateDownload.Exception));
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

        public void CancelDownload()
        {
            // Set before the download is told to stop, so the finished message never reports a
            // cancelled download as completed.
            _downloadCancelled = true;
            _updateDownload.CancelDownload();
        }

        /// <summary>
        /// Called from the download's continuation tasks, so messages are posted in chunk order but
        /// not on the thread running Run.
        /// </summary>
        private static void DownloadProgressUpdatedCallback(int maxValue, int currentValue)
        {
            ComunicationEventManager.Instance.PostMessage(new DownloadProgressMessage(EVENT_DOWNLOAD_PROGRESS_UPDATE, maxValue, currentValue));
        }
    }
}
