/*
 * Hosts WCF services whose contracts derive from IPipeService, and connects clients to them over
 * named pipes. CreateService hosts either a type, which WCF instantiates, or a given object, at
 * baseUrl + serviceKey with the endpoint EndPoint/{serviceKey}. Connect dials that same address
 * and retries until TestConnection answers or 60 seconds of failures have passed. CreateBinding
 * gives both sides the same binding, built from the MaxBufferSize setting and fixed 60-second
 * constants. The CreateService overloads neither catch nor log, so hosting errors reach the
 * caller.
 */
using System;
using System.ServiceModel;
using Global;
using NLog;
using System.Threading;
using CyneRex.CommunicationInterfaces;

namespace CyneRex.Communication.BaseService
{
    public static class PipeServiceFactory
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The parameterless constructor seeds it from the clock. It is used only for 1000 to 1499
        /// ms pauses between failed attempts.
        /// </summary>
        private static readonly Random _rnd = new Random();
        
        /// <summary>
        /// Создать сервис
        /// </summary>
        /// <typeparam name="TImpl">Действующий сервис</typeparam>
        /// <typeparam name="TContract">Контракт</typeparam>
        /// <param name="baseUrl">URL вида net.pipe://localhost/BaseService/</param>
        /// <param name="serviceKey">Уникальный ключ сервиса</param>
        /// <param name="host">ссылка на результирующий сервис</param>
        public static void CreateService<TImpl, TContract>(
            string baseUrl,
            string serviceKey,
            out ServiceHost host)
            where TImpl : class, TContract
            where TContract : class, IPipeService
        {
            // WCF creates TImpl objects according to the service's instancing mode. The path
            // segment EndPoint/ differs from BaseEndPoint/ in BaseServicePipeFactory, so clients
            // of one factory cannot reach hosts of the other.
            host = new ServiceHost(typeof(TImpl), new Uri(baseUrl + serviceKey));

            var binding = CreateBinding(GetBufferSize());
            host.AddServiceEndpoint(typeof(TContract), binding, $"EndPoint/{serviceKey}");
            host.Open();
        }

        /// <summary>
        /// Создать сервис
        /// </summary>
        /// <typeparam name="TImpl">Действующий сервис</typeparam>
        /// <typeparam name="TContract">Контракт</typeparam>
        /// <param name="baseUrl">URL вида net.pipe://localhost/BaseService/</param>
        /// <param name="serviceKey">Уникальный ключ сервиса</param>
        /// <param name="instance">Существующий объект драйвера (иначе будет создан новый)</param>
        /// <param name="host">ссылка на результирующий сервис</param>
        public static void CreateService<TImpl, TContract>(
            string baseUrl,
            string serviceKey,
            TImpl instance,
            out ServiceHost host)
            where TImpl : class, TContract
            where TContract : class, IPipeService
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // WCF accepts a ready object only when TImpl is marked InstanceContextMode.Single, and
            // otherwise throws InvalidOperationException. Every call then runs on this one
            // instance.
            host = new ServiceHost(instance, new Uri(baseUrl + serviceKey));

            var binding = CreateBinding(GetBufferSize());
            host.AddServiceEndpoint(typeof(TContract), binding, $"EndPoint/{serviceKey}");
            host.Open();
        }

        /// <summary>
        /// Присоединиться к открытому сервису
        /// </summary>
        /// <param name="baseUrl">URL вида net.pipe://localhost/BaseService/</param>
        /// <param name="serviceKey">Уникальный ключ открытого сервиса</param>
        /// <param name="factory">Выходной: фабрика</param>
        /// <param name="service">Выходной: контракт действующего сервиса</param>
        public static bool Connect<TContract>(
            string baseUrl, 
            string serviceKey,
            out ChannelFactory<TContract> factory, 
            out TContract service)
            where TContract : class, IPipeService
        {
            factory = null;
            service = default(TContract);

            // Built once and reused by every attempt, because the binding holds only settings.
            var binding = CreateBinding(GetBufferSize());

            // Each call on the returned channel, TestConnection included, times out after 60 s.
            int operationTimeout = GetOperationTimeoutSec();
            int waitTotalSec = GetWaitTotalSec();
            // Checked only after a failure, with a strict greater-than, so an attempt started at
            // 59 s still runs. A slow attempt can push the total past 60 s by up to its own
            // timeout.
            DateTime waitTimestamp = DateTime.Now;
            while (true)
            {
                try
                {
                    factory = new ChannelFactory<TContract>(binding,
                                                            new EndpointAddress(baseUrl
                                                                                + serviceKey
                                                                                + "/EndPoint/"
                                                                                + serviceKey));
                    service = factory.CreateChannel();

                    ((IContextChannel)service).OperationTimeout = TimeSpan.FromSeconds(operationTimeout);
                    service.TestConnection();
                    // On true, the caller owns factory and service and must close or abort them.
                    return true;
                }
                catch (Exception e)
                {
                    _log.Trace(e, $"Waiting connection to {typeof(TContract).Name}");
                    // Abort tears down a faulted factory without the exception that Close could
                    // raise. The next attempt builds a fresh factory.
                    factory?.Abort();

                    if ((DateTime.Now - waitTimestamp).TotalSeconds > waitTotalSec)
                    {
                        _log.Error(e, $"Error connect to {typeof(TContract).Name}");
                        // The out values are not reset, so they may still refer to the aborted
                        // factory and its channel.
                        return false;
                    }

                    Thread.Sleep(_rnd.Next(1000, 1500));
                }
            }
        }

        private static NetNamedPipeBinding CreateBinding(int bufferSize)
        {
            // The receive timeout is 48 hours 20 minutes and the close timeout is 20 minutes. The
            // host and the client both use this same binding.
            return new NetNamedPipeBinding
            {
                MaxConnections = 200,
                MaxBufferSize = bufferSize,
                MaxBufferPoolSize = bufferSize,
                MaxReceivedMessageSize = bufferSize,

                ReaderQuotas =
                {
                    MaxArrayLength = bufferSize,
                    MaxBytesPerRead = bufferSize,
                    MaxStringContentLength = bufferSize,
                    MaxNameTableCharCount = bufferSize,
                },

                CloseTimeout = new TimeSpan(0, 20, 0),
                ReceiveTimeout = new TimeSpan(48, 20, 0),

                // Здесь указывается время, которое ожидает фабрика (клиент) прежде чем выдать ошибку (MaxConnectionAttempts)
                SendTimeout = new TimeSpan(0, 0, GetConnectTimeoutSec()),
            };
        }

        /// <summary>
        /// Read on every call, so each new host or connection picks up the current setting.
        /// 10485760 (10 MB) is passed as the default.
        /// </summary>
        private static int GetBufferSize()
        {
            return GlobalSettings.Settings.ReadSetting<int>("ZennoPoster",
                                                            "Threads",
                                                            "MaxBufferSize",
                                                             10485760); // 10Mb
        }

        /// <summary>
        /// Fixed at 60 s and used as the binding's SendTimeout.
        /// </summary>
        private static int GetConnectTimeoutSec()
        {
            return 60;
        }

        /// <summary>
        /// Fixed at 60 s and applied as the channel's OperationTimeout in Connect.
        /// </summary>
        private static int GetOperationTimeoutSec()
        {
            return 60;
        }

        /// <summary>
        /// Fixed at 60 s: the longest span of failed attempts Connect allows before it returns
        /// false.
        /// </summary>
        private static int GetWaitTotalSec()
        {
            return 60;
        }
    }
}
