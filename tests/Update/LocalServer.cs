/*
 * Serves HTTP on a loopback port picked at construction, passing each request to the test's
 * handler on a pool thread until disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Update
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that stands in for the vendor's server; each request is
    /// answered by the handler the test gives.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string BaseUrl { get; private set; }

        public LocalServer(Action<HttpListenerContext> handler)
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so the
            // HttpListener can then take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(() =>
            {
                // Once Dispose closes the listener, GetContext throws and the accept thread
                // returns.
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        // The response is closed only after the handler returns; an exception from
                        // the handler is swallowed.
                        try { handler(context); context.Response.Close(); }
                        catch (Exception) { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
