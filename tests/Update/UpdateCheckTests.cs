/*
 * Runs UpdateCheckOperation against a LocalServer and checks the message it ends with. Check
 * routes a Client's listener to the operation, enqueues it, waits for the first message, then
 * unroutes and returns it. One test serves a version XML and checks each parsed field, and the
 * other answers 404 and expects an error message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using EventManager;
using FENRINEX.ApplicationUpdateChecker;
using Xunit;

namespace Tests.Update
{
    public class UpdateCheckTests
    {
        private class Client
        {
            public readonly List<Message> Messages = new List<Message>();

            [EventListener("UpdateCheckOperation", "UpdateCheckOperationFinished", "UpdateCheckOperationError")]
            private void OnEnd(object message)
            {
                // The list is locked here and in Check's wait, so adding a message and counting
                // the list never overlap.
                lock (Messages) { Messages.Add((Message)message); }
            }
        }

        private static Message Check(string url)
        {
            var client = new Client();
            var operation = new UpdateCheckOperation(url);
            operation.RouteEvents(client);
            global::CommandManager.CommandManager.Instance.EnqueueCommand(operation, client);
            // Waits at most ten seconds; on timeout SpinUntil returns false and Messages[0] below
            // throws, failing the test instead of hanging.
            SpinWait.SpinUntil(() => { lock (client.Messages) { return client.Messages.Count > 0; } }, 10000);
            operation.UnrouteEvents(client);
            return client.Messages[0];
        }

        [Fact]
        public void CheckReadsTheServedVersionFile()
        {
            const string xml = "<?xml version=\"1.0\"?><appInfo><version>2.1.0.3</version><homeURL>http://127.0.0.1/home</homeURL>" +
                "<installerURL>http://127.0.0.1/setup.msi</installerURL><versionChangesURL>http://127.0.0.1/changes</versionChangesURL>" +
                "<releaseDate>2014-03-05</releaseDate></appInfo>";
            using (var server = new LocalServer(c =>
            {
                // The handler ignores the request path, so any file name under BaseUrl gets this
                // same XML.
                var bytes = Encoding.UTF8.GetBytes(xml);
                c.Response.ContentType = "text/xml";
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }))
            {
                var message = Assert.IsType<VersionInfoMessage>(Check(server.BaseUrl + "accesstoollite-last-version.xml"));

                Assert.Equal("UpdateCheckOperationFinished", message.Topic);
                Assert.Equal(new Version(2, 1, 0, 3), message.VersionInfo.LatestVersion);
                Assert.Equal("http://127.0.0.1/home", message.VersionInfo.HomeUrl);
                Assert.Equal("http://127.0.0.1/setup.msi", message.VersionInfo.InstallerUrl);
                Assert.Equal("http://127.0.0.1/changes", message.VersionInfo.VersionChangesUrl);
                Assert.Equal(new DateTime(2014, 3, 5), message.VersionInfo.ReleaseDate);
            }
        }

        [Fact]
        public void MissingFileEndsInError()
        {
            // Only the status is set; LocalServer then closes the response with an empty body.
            using (var server = new LocalServer(c => c.Response.StatusCode = 404))
            {
                var message = Assert.IsType<ExceptionMessage>(Check(server.BaseUrl + "missing.xml"));

                Assert.Equal("UpdateCheckOperationError", message.Topic);
                Assert.NotNull(message.Exception);
            }
        }
    }
}
