using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using NLog;

namespace Global.WcfHelpers
{
    /// <summary>
    /// A service host: its addresses, implementation, endpoints (relative to the addresses) and contract.
    /// </summary>
    public class HostInfo
    {
        public Uri[] HostAdresses { get; set; }

        public Type HostType { get; set; }

        /// <summary>The singleton implementation; null lets the host create HostType.</summary>
        public object HostObj { get; set; }

        public string[] EndPointAdresses { get; set; }

        public Type EndPointType { get; set; }

        public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>Buffer and message size; 0 keeps the binding's own.</summary>
        public int OverrideBufferSize { get; set; }
    }

    /// <summary>
    /// A channel to a service endpoint.
    /// </summary>
    public class ChannelInfo
    {
        public string EndPointAdress { get; set; }

        public int ConnectTriesCount { get; set; } = 1;

        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public int MaxConnections { get; set; } = 10;
    }

    /// <summary>
    /// Holds a channel factory and the channel it made.
    /// </summary>
    public class WcfKeeper<T> : IDisposable
    {
        public WcfKeeper(ChannelFactory<T> factory, T service)
        {
            Factory = factory;
            Service = service;
        }

        public ChannelFactory<T> Factory { get; }

        public T Service { get; }

        public void Dispose()
        {
            ((IClientChannel)Service).Abort();
            Factory.Abort();
        }
    }

    public static class WcfHelper
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The binding of an address's scheme: net.pipe, net.tcp or http.
        /// </summary>
        public static Binding CreateBinding(Uri address, int bufferSize, int maxConnections, TimeSpan closeTimeout, TimeSpan receiveTimeout, TimeSpan sendTimeout)
        {
            Binding binding;
            switch (address.Scheme)
            {
                case "net.pipe":
                    var pipe = new NetNamedPipeBinding { MaxConnections = maxConnections };
                    if (bufferSize > 0)
                    {
                        pipe.MaxReceivedMessageSize = pipe.MaxBufferPoolSize = pipe.MaxBufferSize = bufferSize;
                        pipe.ReaderQuotas.MaxArrayLength = pipe.ReaderQuotas.MaxStringContentLength = bufferSize;
                    }
                    binding = pipe;
                    break;
                case "net.tcp":
                    var tcp = new NetTcpBinding(SecurityMode.Transport) { MaxConnections = maxConnections };
                    if (bufferSize > 0)
                    {
                        tcp.MaxReceivedMessageSize = tcp.MaxBufferPoolSize = tcp.MaxBufferSize = bufferSize;
                        tcp.ReaderQuotas.MaxArrayLength = tcp.ReaderQuotas.MaxStringContentLength = bufferSize;
                    }
                    binding = tcp;
                    break;
                default:
                    var http = new BasicHttpBinding();
                    if (bufferSize > 0)
                    {
                        http.MaxReceivedMessageSize = http.MaxBufferPoolSize = http.MaxBufferSize = bufferSize;
                        http.ReaderQuotas.MaxArrayLength = http.ReaderQuotas.MaxStringContentLength = bufferSize;
                    }
                    binding = http;
                    break;
            }
            binding.CloseTimeout = closeTimeout;
            binding.ReceiveTimeout = receiveTimeout;
            binding.SendTimeout = sendTimeout;
            return binding;
        }

        public static bool CreateHost(out ServiceHost host, HostInfo info)
        {
            host = null;
            try
            {
                host = info.HostObj != null ? new ServiceHost(info.HostObj, info.HostAdresses) : new ServiceHost(info.HostType, info.HostAdresses);
                foreach (var endPoint in info.EndPointAdresses)
                {
                    var binding = CreateBinding(info.HostAdresses[0], info.OverrideBufferSize, 1000, info.CloseTimeout, info.ReceiveTimeout, info.SendTimeout);
                    host.AddServiceEndpoint(info.EndPointType, binding, endPoint);
                }
                host.Open();
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e, $"WcfHelper.CreateHost {info.HostAdresses?[0]}");
                host?.Abort();
                host = null;
                return false;
            }
        }

        /// <summary>
        /// Opens a channel to info.EndPointAdress, trying ConnectTriesCount times.
        /// </summary>
        public static bool CreateChannel<T>(out WcfKeeper<T> keeper, ChannelInfo info)
        {
            keeper = null;
            var address = new Uri(info.EndPointAdress);
            for (int attempt = 1; attempt <= Math.Max(1, info.ConnectTriesCount); attempt++)
            {
                ChannelFactory<T> factory = null;
                try
                {
                    var binding = CreateBinding(address, int.MaxValue, info.MaxConnections, info.SendTimeout, info.ReceiveTimeout, info.SendTimeout);
                    factory = new ChannelFactory<T>(binding, new EndpointAddress(address));
                    var service = factory.CreateChannel();
                    ((IContextChannel)service).OperationTimeout = info.OperationTimeout;
                    ((IClientChannel)service).Open();
                    keeper = new WcfKeeper<T>(factory, service);
                    return true;
                }
                catch (Exception e)
                {
                    factory?.Abort();
                    _log.Debug(e, $"WcfHelper.CreateChannel {address}, attempt {attempt}");
                    Thread.Sleep(500);
                }
            }
            return false;
        }
    }
}
