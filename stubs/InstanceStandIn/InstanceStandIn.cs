// Stand-in for a browser instance of the product (not rebuilt here): listens on 127.0.0.1 at a given port and
// answers the command center's BaseService_* commands from the state it keeps. Wire: one length-prefixed UTF-8
// string each way (BinaryWriter/BinaryReader); command "address/commandID?name=value&..."; answer a value,
// "OK", or "ERROR:message".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CyneRex.Stubs
{
    public class InstanceStandIn : IDisposable
    {
        public class Form
        {
            public Point Location;
            public Size Size;
            public int Handle;
            public int ServerFormHandle;
            public bool Visible;
        }

        private readonly TcpListener _listener;
        private int _nextHandle = 0x1000;

        public readonly Dictionary<int, Form> Forms = new Dictionary<int, Form>();
        public readonly List<int> StartedProcesses = new List<int>();
        public readonly List<int> StoppedProcesses = new List<int>();
        public int ActivePort;
        public string Proxy;

        public InstanceStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private static int Main(string[] args)
        {
            using (var standIn = new InstanceStandIn(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("instance stand-in listening on 127.0.0.1:{0}; Ctrl+C stops it", standIn.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        var command = new BinaryReader(stream, Encoding.UTF8).ReadString();
                        string answer;
                        lock (Forms)
                        {
                            try
                            {
                                answer = Answer(command);
                            }
                            catch (Exception e)
                            {
                                answer = "ERROR:" + e.Message;
                            }
                        }
                        var writer = new BinaryWriter(stream, Encoding.UTF8);
                        writer.Write(answer);
                        writer.Flush();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private string Answer(string command)
        {
            int query = command.IndexOf('?');
            string path = query < 0 ? command : command.Substring(0, query);
            string id = path.Substring(path.LastIndexOf('/') + 1);
            var args = new Dictionary<string, string>();
            if (query >= 0)
            {
                foreach (var pair in command.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var nameValue = pair.Split('=');
                    args[Uri.UnescapeDataString(nameValue[0])] = Uri.UnescapeDataString(nameValue[1]);
                }
            }
            int Int(string name) => int.Parse(args[name]);
            Form FormOf() => Forms.TryGetValue(Int("port"), out var form) ? form : throw new KeyNotFoundException("no form at port " + args["port"]);

            switch (id)
            {
                case "BaseService_TestConnection":
                    return "true";
                case "BaseService_Count":
                    return Forms.Count.ToString();
                case "BaseService_Contains":
                    return Forms.ContainsKey(Int("port")).ToString().ToLowerInvariant();
                case "BaseService_CreateForm":
                    Forms[Int("port")] = new Form
                    {
                        Location = new Point(Int("locationX"), Int("locationY")),
                        Size = new Size(Int("sizeWidth"), Int("sizeHeight")),
                        Handle = _nextHandle++,
                        ServerFormHandle = _nextHandle++
                    };
                    return "OK";
                case "BaseService_CloseForm":
                    FormOf();
                    Forms.Remove(Int("port"));
                    return "OK";
                case "BaseService_ActivateForm":
                    FormOf();
                    ActivePort = Int("port");
                    return "OK";
                case "BaseService_GetHandle":
                    return FormOf().Handle.ToString();
                case "BaseService_GetServerFormHandle":
                    return FormOf().ServerFormHandle.ToString();
                case "BaseService_GetServerFormLocation":
                    return FormOf().Location.X + "," + FormOf().Location.Y;
                case "BaseService_GetInstanceSnapshot":
                    var size = FormOf().Size;
                    using (var bitmap = new Bitmap(size.Width, size.Height))
                    using (var png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        return size.Width + "," + size.Height + "\n" + Convert.ToBase64String(png.ToArray());
                    }
                case "BaseService_ShowServerForm":
                    FormOf().Location = new Point(Int("x"), Int("y"));
                    FormOf().Visible = true;
                    return "OK";
                case "BaseService_ShowServerForms":
                    var ports = args["ports"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                    for (int i = 0; i < ports.Length; i++)
                    {
                        Forms[ports[i]].Location = new Point(Int("x") + i * Int("shiftX"), Int("y") + i * Int("shiftY"));
                        Forms[ports[i]].Visible = true;
                    }
                    return "OK";
                case "BaseService_HideServerForm":
                    FormOf().Visible = false;
                    return "OK";
                case "BaseService_HideServerForms":
                    foreach (var form in Forms.Values)
                    {
                        form.Visible = false;
                    }
                    return "OK";
                case "BaseService_ProcessStarted":
                    StartedProcesses.AddRange(args["ids"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
                    return "OK";
                case "BaseService_ProcessStopped":
                    StoppedProcesses.Add(Int("pid"));
                    return "OK";
                case "BaseServiceUIConfigurator_SetProxy":
                    Proxy = args["proxy"];
                    return "OK";
                default:
                    return "ERROR:unknown command " + id;
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
