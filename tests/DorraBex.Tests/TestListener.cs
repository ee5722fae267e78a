using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using DorraBex.DataModel;
using Xunit;

namespace DorraBex.Tests
{
    /// <summary>
    /// A listener of the test's own on this machine: it records each request and answers through
    /// the test's function; as the proxy it receives requests for any host.
    /// </summary>
    internal sealed class TestListener : IDisposable
    {
        public readonly string url;
        public readonly List<string> paths = new List<string>();
        public readonly List<string> bodies = new List<string>();
        public readonly List<string> types = new List<string>();
        private readonly HttpListener http = new HttpListener();
        private readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;

        public TestListener(Action<HttpListenerContext, string> answer)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/";
            http.Prefixes.Add("http://+:" + port + "/");
            http.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = http.GetContext();
                        string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        lock (paths)
                        {
                            paths.Add(ctx.Request.Url.PathAndQuery);
                            bodies.Add(body);
                            types.Add(ctx.Request.ContentType);
                        }
                        answer(ctx, body);
                        ctx.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends every request of the process to this listener until disposed.
        /// </summary>
        public TestListener asProxy()
        {
            WebRequest.DefaultWebProxy = new WebProxy(url);
            return this;
        }

        public static void write(HttpListenerContext ctx, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public static string framed(string content)
        {
            return "[TRANS_BEGIN]<response><response_header><type>OK</type><notice exisit=\"false\"></notice></response_header><response_content>" +
                content + "</response_content></response>[TRANS_END]";
        }

        /// <summary>
        /// A form body's fields as the platform decodes them.
        /// </summary>
        public static NameValueCollection fields(string body)
        {
            return HttpUtility.ParseQueryString(body, Encoding.UTF8);
        }

        /// <summary>
        /// Runs the test's call and waits for the callback that it hands on.
        /// </summary>
        public static dataEventArgs wait(Action<dataEventHandler> call)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            dataEventArgs got = null;
            call((sender, e) => { got = e; done.Set(); });
            Assert.True(done.WaitOne(30000), "no callback");
            return got;
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = oldProxy;
            http.Close();
        }
    }
}
