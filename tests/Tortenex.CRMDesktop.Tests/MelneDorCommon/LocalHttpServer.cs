/*
 * Runs a loopback HTTP server on a free port for the length of a test, recording every request and
 * answering it with the status and JSON body the test's function returns. A single background loop
 * serves requests one at a time and stops when the listener is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    /// <summary>
    /// An HTTP server on this machine for the classes that build their own HttpClient: each request is
    /// answered by the test's function from the method, path, headers and body it carries.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        public record Request(string Method, string PathAndQuery, WebHeaderCollection Headers, string Body);

        private readonly HttpListener _listener = new HttpListener();
        public List<Request> Requests { get; } = new List<Request>();
        public string BaseUrl { get; }

        public LocalHttpServer(Func<Request, (int Status, string Json)> answer)
        {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // the HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://localhost:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContextAsync throws once Dispose closes the listener, which ends the
                    // loop.
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var request = new Request(ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, (WebHeaderCollection)ctx.Request.Headers, body);
                    // Requests is filled on the background task while the test reads it, hence the
                    // lock.
                    lock (Requests) Requests.Add(request);
                    var (status, json) = answer(request);
                    // A null JSON answer is sent as an empty body.
                    var bytes = Encoding.UTF8.GetBytes(json ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    await ctx.Response.OutputStream.WriteAsync(bytes);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }
}
