/*
 * Downloads an installer over HTTP with credentials into a file, reading in 8 KB chunks and
 * reporting progress through an optional callback. DownloadLatestVersion blocks until the file is
 * written, cancelled or failed, and it stores failures in Exception rather than throwing them.
 * Progress callbacks run on chained tasks, in order and off the downloading thread, and the method
 * waits for all of them before returning. CancelDownload may be called from another thread.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace FENRINEX.ApplicationUpdateChecker
{
    public delegate void DownloadProgressUpdatedCallback(int maxValue, int currentValue);

    public class UpdateDownload
    {
        /// <summary>
        /// Volatile because CancelDownload sets it from another thread while the read loop polls
        /// it.
        /// </summary>
        private volatile bool _operationCanceled;

        private readonly DownloadProgressUpdatedCallback _downloadProgressUpdatedCallback;
        private readonly string _installerUrl;
        private readonly NetworkCredential _credentials;
        private int _maxProgressValue;
        private int _currentProgressValue;
        /// <summary>
        /// Tail of the callback chain. It starts completed, so the first notification runs at once.
        /// </summary>
        private Task _notification = Task.FromResult(0);

        public string InstallerDownloadPath { get; private set; }
        public Exception Exception { get; private set; }

        public UpdateDownload(string installerUrl, string user, SecureString password,
            DownloadProgressUpdatedCallback downloadProgressUpdatedCallback = null)
            :this(installerUrl,Path.Combine(Path.GetTempPath(), string.Format("updateinstaller{0}.msi", DateTime.Now.ToString("ddMMyyhhmmss"))),
            user, password, downloadProgressUpdatedCallback) { }

        public UpdateDownload(string installerUrl, string installerDownloadPath, string user, SecureString password,
            DownloadProgressUpdatedCallback downloadProgressUpdatedCallback = null)
        {
            _downloadProgressUpdatedCallback = downloadProgressUpdatedCallback;
            _operationCanceled = false;

            _installerUrl = installerUrl;
            InstallerDownloadPath = installerDownloadPath;
            _maxProgressValue = 1;
            _currentProgressValue = 0;

            _credentials = new NetworkCredential(user, password);
        }

        public void DownloadLatestVersion()
        {
            try
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(_installerUrl);
                webRequest.Credentials = _credentials;

                // Disposing the response closes it and its stream on every path.
                using (var webResponse = webRequest.GetResponse())
                {
                    // Zero marks an unknown size. It stays zero when no Content-Length header
                    // comes back, and the loop then reads until the stream ends.
                    _maxProgressValue = 0;

                    for (var i = 0; i < webResponse.Headers.Count; i++)
                    {
                        if (webResponse.Headers.GetKey(i).ToLower() == "content-length") //size as int
                        {
                            _maxProgressValue = Convert.ToInt32(webResponse.Headers.Get(i));
                        }
                    }

                    DownloadFile(webResponse.GetResponseStream());
                    // Waits for the queued progress callbacks, so none of them runs after this
                    // method returns and the caller posts its result.
                    _notification.Wait();
                }
            }
            catch (Exception exception)
            {
                Exception = exception;
            }
        }

        public void CancelDownload()
        {
            _operationCanceled = true;
        }

        private void DownloadFile(Stream originStream)
        {
            using (var stream = new FileStream(InstallerDownloadPath, FileMode.Create, FileAccess.Write))
            {
                Exception = null;
                _currentProgressValue = 0;
                var buffer = new byte[8192];

                NotifyDownloadProgressUpdated();

                // With a size of 20000, the reads ask for 8192, then 8192, then 3616 bytes, so no
                // more than the announced length is read.
                while (_maxProgressValue == 0 || _currentProgressValue < _maxProgressValue)
                {
                    // On cancellation the loop stops with Exception still null, and the file keeps
                    // the bytes written so far.
                    if (_operationCanceled)
                        break;

                    var maxRead = buffer.Length;

                    if(_maxProgressValue != 0 && (_currentProgressValue + maxRead) > _maxProgressValue)
                        maxRead = _maxProgressValue - _currentProgressValue;

                    var bytesRead = originStream.Read(buffer, 0, maxRead);

                    // A read of zero means the server closed the stream. This ends an unknown-size
                    // download, and also one that is shorter than announced.
                    if (bytesRead <= 0)
                        break;

                    stream.Write(buffer, 0, bytesRead);
                    _currentProgressValue += bytesRead;

                    NotifyDownloadProgressUpdated();
                }
            }

            originStream.Close();
        }

        private void NotifyDownloadProgressUpdated()
        {
            if (_downloadProgressUpdatedCallback != null)
            {
                // Copies are captured so the callback reports the values at this moment, not those
                // of a later chunk.
                int maxValue = _maxProgressValue, currentValue = _currentProgressValue;
                _notification = _notification.ContinueWith(t => _downloadProgressUpdatedCallback(maxValue, currentValue));
            }
        }
    }
}
