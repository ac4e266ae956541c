/*
 * Checks the update download against a local HTTP server. A download must write exactly the served
 * bytes and report its end once, a cancelled download must end without DownloadEnded, and an
 * unreachable URL must end with an error message. Client collects the messages of the four update
 * download topics through its EventListener method. Download gets an operation from the update
 * singleton and queues it on the command manager together with the client.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AccesstoolLite.Private;
using EventManager;
using FENRINEX.ApplicationUpdateChecker;
using Xunit;

namespace Tests.Update
{
    public class ApplicationUpdateTests
    {
        private class Client
        {
            public readonly List<Message> Messages = new List<Message>();

            [EventListener("UpdateDownloadOperation", "UpdateDownloadOperationProgressUpdate", "UpdateDownloadOperationFinished", "UpdateDownloadOperationError")]
            private void OnMessage(object message)
            {
                // Messages arrive on another thread, so both this add and the read in Ended lock
                // the list.
                lock (Messages) { Messages.Add((Message)message); }
            }

            public bool Ended()
            {
                // Any message other than progress counts as the end, whether it reports success or
                // an error.
                lock (Messages) { return Messages.Any(m => !(m is DownloadProgressMessage)); }
            }
        }

        /// <summary>
        /// 100000 bytes of i*7 cut to a byte, so a misplaced chunk changes the file content.
        /// </summary>
        private static readonly byte[] Installer = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();

        private static void Download(string url, Client client)
        {
            var operation = ApplicationUpdate.Instance.GetNewDownloadOperation(url, client);
            global::CommandManager.CommandManager.Instance.EnqueueCommand(operation, client);
        }

        [Fact]
        public void DownloadWritesTheServedBytesAndEndsOnce()
        {
            var release = new ManualResetEventSlim(false);
            using (var server = new LocalServer(c =>
            {
                c.Response.ContentLength64 = Installer.Length;
                // The server sends the first 30000 bytes and flushes; for cancel.msi it then waits
                // for the test's release, so the cancel arrives while the transfer is unfinished.
                c.Response.OutputStream.Write(Installer, 0, 30000);
                c.Response.OutputStream.Flush();
                if (c.Request.Url.AbsolutePath.EndsWith("cancel.msi"))
                {
                    release.Wait(10000);
                }
                c.Response.OutputStream.Write(Installer, 30000, Installer.Length - 30000);
            }))
            {
                var first = new Client();
                Download(server.BaseUrl + "setup.msi", first);
                Assert.True(SpinWait.SpinUntil(first.Ended, 10000));
                // The pause gives any late extra message time to arrive before the messages are
                // counted.
                Thread.Sleep(200);

                var finished = Assert.IsType<DownloadPathMessage>(first.Messages.Last());
                Assert.True(finished.DownloadEnded);
                Assert.Equal(Installer, File.ReadAllBytes(finished.InstallerDownloadPath));
                File.Delete(finished.InstallerDownloadPath);
                var progress = first.Messages.OfType<DownloadProgressMessage>().ToList();
                // Every progress message reports the ContentLength64 value as its maximum, and the
                // last one reaches it.
                Assert.All(progress, p => Assert.Equal(Installer.Length, p.MaxValue));
                Assert.Equal(Installer.Length, progress.Last().CurrentValue);

                var second = new Client();
                Download(server.BaseUrl + "cancel.msi", second);
                Assert.True(SpinWait.SpinUntil(() => { lock (second.Messages) { return second.Messages.Count > 0; } }, 10000));
                ApplicationUpdate.Instance.CancelCurrentDownload();
                release.Set();
                Assert.True(SpinWait.SpinUntil(second.Ended, 10000));
                Thread.Sleep(200);

                Assert.False(Assert.IsType<DownloadPathMessage>(second.Messages.Last()).DownloadEnded);
                // The first client still holds a single DownloadPathMessage, so the end of the
                // second download reached only the second client.
                Assert.Single(first.Messages.OfType<DownloadPathMessage>());

                var third = new Client();
                Download(server.BaseUrl + "setup.msi", third);
                Assert.True(SpinWait.SpinUntil(third.Ended, 10000));
                Thread.Sleep(200);
                // Likewise, the end of the third download must not reach the second client.
                Assert.Single(second.Messages.OfType<DownloadPathMessage>());
            }
        }

        [Fact]
        public void UnreachableInstallerEndsInError()
        {
            string url;
            // The URL comes from a server that is already disposed when the download starts.
            using (var server = new LocalServer(c => { }))
            {
                url = server.BaseUrl + "setup.msi";
            }
            var client = new Client();
            Download(url, client);

            Assert.True(SpinWait.SpinUntil(client.Ended, 10000));
            Assert.Equal("UpdateDownloadOperationError", client.Messages.Last().Topic);
        }
    }
}
