using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CyneRex.EventArguments.TrafficMonitor;
using CyneRex.InterfacesLibrary.Enums.Http;
using CyneRex.Stubs;
using Global;
using Global.Browser;
using Global.SettingsManager;
using HttpExecutor;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Settings")]
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// The local HTTP server the requests go to.
        /// </summary>
        private sealed class TestServer : StandInServer
        {
            public string LastCookie;

            public TestServer() : base(0)
            {
            }

            protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
            {
                LastCookie = request.Headers["Cookie"];
                switch (request.Url.AbsolutePath)
                {
                    case "/page":
                        response.AppendHeader("Set-Cookie", "sid=abc; Path=/");
                        Write(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<p>héllo</p>"));
                        break;
                    case "/unknown-charset":
                        Write(response, "text/plain; charset=x-unknown", Encoding.UTF8.GetBytes("plain"));
                        break;
                    case "/echo":
                        Write(response, "text/plain", Encoding.UTF8.GetBytes(request.ContentType + "\n").Concat(body).ToArray());
                        break;
                    case "/report":
                        response.AppendHeader("Content-Disposition", "attachment; filename=\"report.pdf\"");
                        Write(response, "application/pdf", new byte[] { 37, 80, 68, 70 });
                        break;
                    case "/long-name":
                        response.AppendHeader("Content-Disposition", "attachment; filename=\"v." + new string('a', 300) + "\"");
                        Write(response, "application/pdf", new byte[] { 37, 80, 68, 70 });
                        break;
                    case "/img/picture":
                        Write(response, "image/png", new byte[] { 137, 80, 78, 71 });
                        break;
                    case "/slow":
                        Thread.Sleep(3000);
                        Write(response, "text/plain", new byte[0]);
                        break;
                    default:
                        response.StatusCode = 404;
                        Write(response, "text/plain", Encoding.UTF8.GetBytes("not found"));
                        break;
                }
            }
        }

        /// <summary>
        /// A small HTTP proxy: answers 407 until Basic credentials come, then records the request and hands it on to
        /// target (.NET never sends a loopback address through a proxy, so the requests name another host).
        /// </summary>
        private sealed class TestProxy : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Passed = new List<string>();

            public TestProxy(string target)
            {
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (var client = _listener.AcceptTcpClient())
                            {
                                var stream = client.GetStream();
                                var head = new StringBuilder();
                                for (int b; !head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0;)
                                    head.Append((char)b);
                                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                var auth = lines.FirstOrDefault(l => l.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase));
                                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"test\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                if (auth != null)
                                {
                                    Passed.Add(lines[0] + " " + auth.Substring(20).Trim());
                                    var body = new WebClient().DownloadData(target + new Uri(lines[0].Split(' ')[1]).PathAndQuery.Substring(1));
                                    answer = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n").Concat(body).ToArray();
                                }
                                stream.Write(answer, 0, answer.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // stopped (or a request it couldn't hand on: the test sees nothing recorded)
                    }
                }) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public void Dispose() => _listener.Stop();
        }

        private readonly TestServer _server = new TestServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _previousLocation = SettingsLocationManager.Instance.BaseLocation;

        public CoreTests()
        {
            Directory.CreateDirectory(_folder);
            SettingsLocationManager.Instance.BaseLocation = _folder;
        }

        public void Dispose()
        {
            SettingsLocationManager.Instance.BaseLocation = _previousLocation;
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private (string result, byte[] bytes, int code, bool timeout, string cookie, string error) Download(ParseData data, bool needThread = false, Func<bool> check = null)
        {
            ResourceExecutorZennoLib.Instance.DownloadDirectly(data, out var result, out var bytes, out var code, out var timeout, out var cookie, out var error, needThread, false, check);
            return (result, bytes, code, timeout, cookie, error);
        }

        [Theory]
        [InlineData(HttpClientSettings.ForceCustomClient)]
        [InlineData(HttpClientSettings.ForceIntegratedClient)]
        public void Get_ReturnsHeaderBodyCodeCookiesAndBytes(HttpClientSettings client)
        {
            var data = new ParseData { TargetAddress = _server.Url + "page", HttpClientSetting = client, Cookies = "a=1", NeedReturnResultCookie = true };
            var get = Download(data);
            Assert.Equal(200, get.code);
            Assert.StartsWith("HTTP/1.1 200", get.result);
            Assert.EndsWith("\r\n\r\n<p>héllo</p>", get.result);
            Assert.Equal("sid=abc", get.cookie);
            Assert.Equal("a=1", _server.LastCookie);

            data = new ParseData { TargetAddress = _server.Url + "page", HttpClientSetting = client, Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY, NeedReturnResultBytes = true };
            get = Download(data);
            Assert.Equal("<p>héllo</p>", get.result);
            Assert.Equal(Encoding.UTF8.GetBytes("<p>héllo</p>"), get.bytes);
            Assert.Null(get.cookie);

            data.Responce = ParseData.EnumResponceType.RESPONSE_LETTERANDBYTES;
            var letter = Encoding.UTF8.GetString(Download(data).bytes);
            Assert.Matches(@"^HTTP/1\.1 200 OK\r\n[\s\S]*\r\n\r\n<p>héllo</p>$", letter);

            var unknown = Download(new ParseData { TargetAddress = _server.Url + "unknown-charset", HttpClientSetting = client, Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY });
            Assert.Equal((200, "plain"), (unknown.code, unknown.result));

            if (client == HttpClientSettings.ForceIntegratedClient)
            {
                using (var proxy = new TestProxy(_server.Url))
                {
                    var proxied = Download(new ParseData { TargetAddress = "http://cynerex.test/page", HttpClientSetting = client, ProxyAddress = "127.0.0.1", ProxyPort = proxy.Port, ProxyLogin = "user", ProxyPassword = "pw", Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY });
                    Assert.Equal("<p>héllo</p>", proxied.result);
                    Assert.Equal(new[] { $"GET http://cynerex.test/page HTTP/1.1 Basic {Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pw"))}" }, proxy.Passed);
                }
            }
        }

        [Theory]
        [InlineData(HttpClientSettings.ForceCustomClient, true)]
        [InlineData(HttpClientSettings.ForceIntegratedClient, false)]
        public void Post_FormAndMultipart(HttpClientSettings client, bool legacyMultipart)
        {
            var form = Download(new ParseData { TargetAddress = _server.Url + "echo", HttpClientSetting = client, PostData = "a=1&b=x%20y", Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY });
            Assert.Equal("application/x-www-form-urlencoded\na=1&b=x%20y", form.result);

            var file = Path.Combine(_folder, "upload.txt");
            File.WriteAllText(file, "file content");
            var data = new ParseData { TargetAddress = _server.Url + "echo", HttpClientSetting = client, PostData = "title=demo&doc=@" + file, ContentType = "multipart/form-data", Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY };
            ResourceExecutorZennoLib.Instance.DownloadDirectly(data, out var multipart, out _, out _, out _, out _, out _, useLegacyMultipartHandler: legacyMultipart);
            var boundary = multipart.Split('\n')[0].Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            Assert.Matches($"--{boundary}\r\nContent-(Type: [^\r]*\r\nContent-)?Disposition: form-data; name=\"?title\"?\r\n\r\ndemo\r\n", multipart);
            Assert.Matches($"--{boundary}\r\nContent-(Type: [^\r]*\r\nContent-)?Disposition: form-data; name=\"?doc\"?; filename=\"?upload.txt\"?[^\r]*\r\n(Content-Type: [^\r]*\r\n)?\r\nfile content\r\n", multipart);
            Assert.EndsWith($"--{boundary}--\r\n", multipart);
        }

        [Theory]
        [InlineData(HttpClientSettings.ForceCustomClient)]
        [InlineData(HttpClientSettings.ForceIntegratedClient)]
        public void DownloadToFile_NamedFromHeaderOrUrl(HttpClientSettings client)
        {
            var downloads = Path.Combine(_folder, "downloads");
            var report = Download(new ParseData { TargetAddress = _server.Url + "report", HttpClientSetting = client, DownloadsPath = downloads, Responce = ParseData.EnumResponceType.RESPONSE_FILE });
            Assert.Equal(Path.Combine(downloads, "report.pdf"), report.result);
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(report.result));
            var longName = Download(new ParseData { TargetAddress = _server.Url + "long-name", HttpClientSetting = client, DownloadsPath = downloads, Responce = ParseData.EnumResponceType.RESPONSE_FILE });
            Assert.Equal(Path.Combine(downloads, "v." + new string('a', 253)), longName.result);

            var picture = Download(new ParseData { TargetAddress = _server.Url + "img/picture", HttpClientSetting = client, DownloadsPath = downloads, Responce = ParseData.EnumResponceType.RESPONSE_BYPATH });
            Assert.EndsWith("\r\n\r\n" + Path.Combine(downloads, "picture.png"), picture.result);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(downloads, "picture.png")));
        }

        [Fact]
        public void Errors_UnreachableNotFoundAbortedAndThreadPath()
        {
            var closed = new ParseData { TargetAddress = "http://127.0.0.1:1/", HttpClientSetting = HttpClientSettings.ForceCustomClient };
            var unreachable = Download(closed);
            Assert.Equal((string.Empty, 0, false), (unreachable.result, unreachable.code, unreachable.timeout));
            Assert.NotEmpty(unreachable.error);

            var notFound = Download(new ParseData { TargetAddress = _server.Url + "missing", Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY });
            Assert.Equal((404, "not found"), (notFound.code, notFound.result));

            Assert.True(Download(new ParseData { TargetAddress = _server.Url + "page", IsAborted = true }).timeout);
            foreach (var client in new[] { HttpClientSettings.ForceCustomClient, HttpClientSettings.ForceIntegratedClient })
                Assert.True(Download(new ParseData { TargetAddress = _server.Url + "slow", HttpClientSetting = client, Timeout = 1000 }).timeout);

            var threaded = Download(new ParseData { TargetAddress = _server.Url + "missing", Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY }, needThread: true);
            Assert.Equal((404, "not found"), (threaded.code, threaded.result));
            var started = DateTime.Now;
            var stopped = Download(new ParseData { TargetAddress = _server.Url + "slow" }, needThread: true, check: () => true);
            Assert.True((DateTime.Now - started).TotalSeconds < 2);
            Assert.Equal(0, stopped.code);
        }

        [Fact]
        public void ConnectionPools_ReuseReturnedClientsOnly()
        {
            var pool = HttpConnectionPoolZennoLib.Instance;
            var cleanup = typeof(HttpConnectionPoolZennoLib).GetMethod("CleanupUnusedConnections", BindingFlags.NonPublic | BindingFlags.Instance);
            File.WriteAllLines(Path.Combine(_folder, SettingsStore.FileName), new[] { "[HttpSettings]", "ConnectionPooling.ConnectionTimeoutSeconds=3600" });
            cleanup.Invoke(pool, new object[] { null });
            var data = new ParseData { TargetAddress = _server.Url + "page", ThreadId = 777001 };

            var first = pool.GetHttp(data);
            var busy = pool.GetHttp(data);
            Assert.NotSame(first.GetHttpClient(), busy.GetHttpClient());
            pool.ReturnHttp(first, data);
            Assert.Same(first, pool.GetHttp(data));
            pool.ReturnHttp(first, data);

            pool.CloseConnectionsForCurrentThread(777001);
            Assert.Throws<ObjectDisposedException>(() => first.GetHttpClient().GetAsync(_server.Url + "page").GetAwaiter().GetResult());
            var fresh = pool.GetHttp(data);
            Assert.NotSame(first, fresh);
            var overflow = pool.GetHttp(data);
            pool.ReturnHttp(fresh, data);

            File.WriteAllLines(Path.Combine(_folder, SettingsStore.FileName), new[] { "[HttpSettings]", "ConnectionPooling.ConnectionTimeoutSeconds=0" });
            Thread.Sleep(20);
            cleanup.Invoke(pool, new object[] { null });
            Assert.NotSame(fresh, pool.GetHttp(data));
            Assert.Equal(HttpStatusCode.OK, overflow.GetHttpClient().GetAsync(_server.Url + "page").GetAwaiter().GetResult().StatusCode);

            File.WriteAllLines(Path.Combine(_folder, SettingsStore.FileName), new[] { "[HttpSettings]", "ConnectionPooling.EnableConnectionPooling=false" });
            cleanup.Invoke(pool, new object[] { null });
            var unpooled = pool.GetHttp(data);
            pool.ReturnHttp(unpooled, data);
            Assert.NotSame(unpooled, pool.GetHttp(data));
            File.Delete(Path.Combine(_folder, SettingsStore.FileName));
            cleanup.Invoke(pool, new object[] { null });

            var chilkat = HttpConnectionPoolChilkat.Instance;
            var integrated = chilkat.GetHttp(data);
            Assert.NotSame(integrated, chilkat.GetHttp(data));
            chilkat.ReturnHttp(integrated, data);
            Assert.Same(integrated, chilkat.GetHttp(data));
            chilkat.CloseConnectionsForCurrentThread(777001);
        }

        [Fact]
        public void TrafficNotifier_TellsRequestAndResponse()
        {
            RequestNotifyEventArgs request = null;
            ResponseNotifyEventArgs response = null;
            var data = new ParseData { TargetAddress = _server.Url + "page", Headers = { "X-Test: 1" } };
            EventHandler<RequestNotifyEventArgs> onRequest = (sender, e) => { if (sender == data) request = e; };
            EventHandler<ResponseNotifyEventArgs> onResponse = (sender, e) => { if (sender == data) response = e; };
            TrafficNotifier.Instance.RequestNotify += onRequest;
            TrafficNotifier.Instance.ResponseNotify += onResponse;
            try
            {
                Download(data);
                Assert.Equal((_server.Url + "page", "GET", "X-Test: 1"), (request.Url, request.Method, request.Headers));
                Assert.Equal((_server.Url + "page", 200), (response.Url, response.ResponseCode));
                Assert.Contains("Set-Cookie: sid=abc", response.Headers);
            }
            finally
            {
                TrafficNotifier.Instance.RequestNotify -= onRequest;
                TrafficNotifier.Instance.ResponseNotify -= onResponse;
            }
        }
    }
}
