using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using CyneRex.CommandCenter;
using CyneRex.Communication.BaseService;
using CyneRex.CommunicationInterfaces;
using CyneRex.Stubs;
using Global;
using Global.SettingsManager;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Settings")]
    public class CommunicationTests
    {
        public class PipeService : IPipeService
        {
            public bool TestConnection() => true;
        }

        [Fact]
        public void BaseServiceViaCommandCenter_DrivesTheInstance()
        {
            using (var instance = new InstanceStandIn(0))
            using (var service = new BaseServiceViaCommandCenter(instance.Port, ConnectionType.Tcp))
            {
                Assert.True(service.TestConnection());
                service.CreateForm(9001, new Point(1, 2), new Size(40, 30));
                service.CreateForm(9002, new Point(3, 4), new Size(20, 10));
                Assert.Equal(2, service.Count());
                Assert.True(service.Contains(9001));
                service.ShowServerForm(9001, 100, 50);
                Assert.Equal(new Point(100, 50), service.GetServerFormLocation(9001));
                Assert.True(instance.Forms[9001].Visible);

                var snapshot = service.GetInstanceSnapshot(9001, out var size);
                Assert.Equal(new Size(40, 30), size);
                using (var image = Image.FromStream(new MemoryStream(snapshot)))
                    Assert.Equal(new Size(40, 30), image.Size);

                service.ActivateForm(9002);
                Assert.Equal(9002, instance.ActivePort);
                Assert.Equal(instance.Forms[9001].Handle, service.GetHandle(9001).ToInt32());
                Assert.Equal(instance.Forms[9001].ServerFormHandle, service.GetServerFormHandle(9001).ToInt32());
                service.HideServerForm(9001);
                Assert.False(instance.Forms[9001].Visible);
                service.ShowServerForms(new[] { 9001, 9002 }, 10, 20, 5, 6);
                Assert.Equal(new Point(15, 26), instance.Forms[9002].Location);
                service.HideServerForms();
                Assert.False(instance.Forms[9002].Visible);
                service.ProcessStarted(new[] { 11, 12 });
                service.ProcessStopped(11);
                Assert.Equal(new[] { 11, 12 }, instance.StartedProcesses);
                Assert.Equal(new[] { 11 }, instance.StoppedProcesses);
                service.SetProxy("http://user:p&ss@proxy:8080");
                Assert.Equal("http://user:p&ss@proxy:8080", instance.Proxy);

                service.CloseForm(9002);
                Assert.Equal(1, service.Count());
                Assert.False(service.Contains(9002));
                Assert.Equal(Point.Empty, service.GetServerFormLocation(9002)); // ERROR answer gives the default
                Assert.True(service.TestConnection());
            }
        }

        [Fact]
        public void BaseServiceViaCommandCenter_NothingListening_ReturnsDefaults()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var service = new BaseServiceViaCommandCenter(port, ConnectionType.Tcp))
            {
                Assert.False(service.TestConnection());
                Assert.Equal(0, service.Count());
                Assert.Null(service.GetInstanceSnapshot(1, out var size));
                Assert.Equal(Size.Empty, size);
                service.CreateForm(1, Point.Empty, Size.Empty);
            }
        }

        [Fact]
        public void Factories_OpenNamedPipeHostsWithBufferSizeFromSettings()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, SettingsStore.FileName), new[] { "[ZennoPoster]", "Threads.MaxBufferSize=65536" });
            var previous = SettingsLocationManager.Instance.BaseLocation;
            SettingsLocationManager.Instance.BaseLocation = folder;
            GlobalSettings.Settings = new SettingsStore();
            ServiceHost baseHost = null, pipeHost = null;
            try
            {
                var key = Guid.NewGuid().ToString("N");
                BaseServicePipeFactory.CreateBaseService<BaseServiceViaCommandCenter, IBaseService>("net.pipe://localhost/BaseService/", key, out baseHost);
                PipeServiceFactory.CreateService<PipeService, IPipeService>("net.pipe://localhost/PipeService/", key, out pipeHost);

                Assert.Equal(CommunicationState.Opened, baseHost.State);
                var endpoint = Assert.Single(baseHost.Description.Endpoints);
                Assert.Equal($"net.pipe://localhost/BaseService/{key}/BaseEndPoint/{key}", endpoint.Address.Uri.ToString());
                Assert.Equal(65536, ((NetNamedPipeBinding)endpoint.Binding).MaxBufferSize);
                Assert.Equal(CommunicationState.Opened, pipeHost.State);
                Assert.Equal($"net.pipe://localhost/PipeService/{key}/EndPoint/{key}", Assert.Single(pipeHost.Description.Endpoints).Address.Uri.ToString());
            }
            finally
            {
                baseHost?.Abort();
                pipeHost?.Abort();
                SettingsLocationManager.Instance.BaseLocation = previous;
                GlobalSettings.Settings = new SettingsStore();
                Directory.Delete(folder, true);
            }
        }
    }
}
