/*
 * Shared test helpers. TestServer is a local HttpListener that records the method, content type
 * and body of the latest request and answers with a reply each test supplies. Dropping gives a URL
 * whose server reads the request and hangs up without replying. TestDirs hands out fresh folders
 * under one temporary root per run and points the desktop there. Tests run one at a time for the
 * whole assembly because the desktop, environment variables and api_static.Server are shared
 * process state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientSetup.Tests
{
    // 测试用的本机 HTTP 服务：记下每个请求，由 answer 决定回应
    class TestServer : IDisposable
    {
        public readonly string Url;
        /// <summary>
        /// Overwritten on every request by the listener thread. They are set before answer runs, so
        /// a test sees them once its call has returned.
        /// </summary>
        public string Method, ContentType;
        public byte[] Body;
        private readonly HttpListener listener = new HttpListener();

        public TestServer(Action<HttpListenerResponse> answer)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    try { ctx = listener.GetContext(); } catch { return; }
                    var ms = new MemoryStream();
                    // The whole request body is read before replying, so Body is complete by the
                    // time the client gets its answer.
                    ctx.Request.InputStream.CopyTo(ms);
                    Method = ctx.Request.HttpMethod;
                    ContentType = ctx.Request.ContentType;
                    Body = ms.ToArray();
                    answer(ctx.Response);
                    // answer writes the status, type and bytes, and Close sends the response.
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public string Text { get { return System.Text.Encoding.UTF8.GetString(Body); } }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port. It is read and released at once so the
            // caller can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // 收下请求后不回答就断开连接的服务
        public static string Dropping()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new Thread(() =>
            {
                while (true)
                {
                    using (var c = l.AcceptTcpClient())
                    {
                        c.ReceiveTimeout = 300;
                        // Reads until the client stops sending or 300 ms pass with no data, which
                        // throws IOException. Disposing the client then drops the connection with
                        // no HTTP reply.
                        try { while (c.GetStream().Read(new byte[4096], 0, 4096) > 0) { } } catch (IOException) { }
                    }
                }
            }) { IsBackground = true }.Start();
            // The listener stays open, served by the background thread, for the rest of the run.
            return "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
        }

        public void Dispose()
        {
            // Closing makes the pending GetContext throw, which ends the background thread.
            listener.Close();
        }
    }

    static class TestDirs
    {
        // 每次测试运行用自己的临时目录，桌面也指向其中（Mono 按 XDG_DESKTOP_DIR 找桌面）
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ClientSetupTests-" + Guid.NewGuid().ToString("N"));

        public static string Desktop()
        {
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Root, "Desktop"));
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Created here because nothing else makes the desktop folder under Root.
            Directory.CreateDirectory(desktop);
            return desktop;
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
