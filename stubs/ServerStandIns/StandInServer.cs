// Base of the server stand-ins (IdP, OTLP collector, Amplitude, bot store): a small HTTP server on 127.0.0.1 at a given
// port (0: a free one), answering each request on a background thread. Start one: ServerStandIns.exe KIND PORT ...
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CyneRex.Stubs
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected StandInServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}/";

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    byte[] body;
                    using (var buffer = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(buffer);
                        body = buffer.ToArray();
                    }
                    lock (this)
                    {
                        Handle(context.Request, body, context.Response);
                    }
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        protected abstract void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response);

        protected static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            StandInServer server;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "idp" when args.Length == 6:
                    var idp = new IdpStandIn(port, args[2], args[3]);
                    idp.Users[args[4]] = args[5];
                    server = idp;
                    break;
                case "otlp":
                    server = new OtlpStandIn(port);
                    break;
                case "amplitude":
                    server = new AmplitudeStandIn(port);
                    break;
                case "botstore" when args.Length == 4:
                    var store = new BotStoreStandIn(port);
                    store.Users[args[2]] = args[3];
                    server = store;
                    break;
                default:
                    Console.Error.WriteLine("usage: ServerStandIns idp PORT CLIENT_ID CLIENT_SECRET USER PASSWORD | otlp PORT | amplitude PORT | botstore PORT LOGIN PASSWORD");
                    return 2;
            }
            using (server)
            {
                Console.WriteLine("{0} listening on {1}; Ctrl+C stops it", args[0], server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
