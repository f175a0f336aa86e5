/*
 * Lets tests answer the launcher's web requests locally. The constructor starts an HttpListener on
 * a free port and makes it the default proxy, and https requests to the portal host are rewritten
 * to plain http on that port. A background thread hands each request to the handler and closes the
 * response.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The listener, the proxy and the https redirection are global to the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoLin.Tests
{
    /// <summary>
    /// A local HttpListener that answers, inside the test process, the requests the code makes to
    /// its fixed hosts: http through WebRequest.DefaultWebProxy, https://www.gameportal.example
    /// through WebRequest.RegisterPrefix.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        private static int port;
        private readonly HttpListener listener = new HttpListener();
        private readonly Action<HttpListenerContext> handler;

        /// <summary>
        /// RegisterPrefix is process-wide, so it is done once, in the static constructor.
        /// </summary>
        static LocalServer()
        {
            WebRequest.RegisterPrefix("https://www.gameportal.example/", new Redirect());
        }

        public LocalServer(Action<HttpListenerContext> handler)
        {
            this.handler = handler;
            // Port 0 lets the system pick a free port, which is read and then released for the
            // listener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The * host accepts requests whatever Host header the proxied request carries.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // A failing handler becomes a 500 answer and does not end the serving thread.
                try { handler(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                try { context.Response.Close(); }
                catch (Exception) { }
            }
        }

        public static void Answer(HttpListenerContext context, byte[] body)
        {
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private class Redirect : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp("http://127.0.0.1:" + port + uri.PathAndQuery);
            }
        }
    }
}
