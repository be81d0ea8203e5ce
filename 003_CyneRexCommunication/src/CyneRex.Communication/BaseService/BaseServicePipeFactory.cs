using Global;
using System;
using System.ServiceModel;
using System.Threading;
using NLog;
using CyneRex.CommunicationInterfaces;

namespace CyneRex.Communication.BaseService
{
    public class BaseServicePipeFactory
    {
        #region Поля

        /// <summary>
        /// _log
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used only for the pause between failed connect attempts: Next(1000, 1500) gives 1000 to
        /// 1499 ms, which staggers the retries of clients that start together.
        /// </summary>
        private static readonly Random _rnd = new Random(Variables.MainRandom.GetNext());

        internal static string DEFAULT_BASE_URL = "net.pipe://localhost/BaseService/";

        #endregion

        public static void CreateBaseService<T, I>(string serviceKey, out ServiceHost host) where T : class, I where I : IBaseService
        {
            CreateBaseService<T, I>(DEFAULT_BASE_URL, serviceKey, out host);
        }

        public static void CreateBaseService<T, I>(string baseUrl, string serviceKey, out ServiceHost host)
        where T : class, I
        where I : IBaseService
        {
            host = null;
            try
            {
                host = new ServiceHost(typeof(T), new Uri(baseUrl + serviceKey));

                // 10485760 bytes (10 MB) is passed as the default. The same value caps the buffer,
                // the pool, the received message size and each reader quota, so a bigger message
                // needs the setting raised for both host and client.
                int bufferSize = GlobalSettings.Settings
                                               .ReadSetting<int>("ZennoPoster",
                                                                 "Threads",
                                                                 "MaxBufferSize",
                                                                  10485760); // 10Mb

                // new TimeSpan(0, 24, 10, 0) is 0 days, 24 hours and 10 minutes. That is how long
                // a session may stay idle before the host drops it. Close and send get 20 minutes.
                NetNamedPipeBinding binding = new NetNamedPipeBinding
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
                    ReceiveTimeout = new TimeSpan(0, 24, 10, 0),
                    SendTimeout = new TimeSpan(0, 20, 0),
                };

                // Combined with the base address, this gives baseUrl + key + "/BaseEndPoint/" +
                // key, the exact string that ConnectToBaseService dials.
                host.AddServiceEndpoint(typeof(I), binding, $"BaseEndPoint/{serviceKey}");

                host.Open();
            }
            catch (Exception e)
            {
                // The flush writes the entry out before the rethrow, and the rethrow keeps the
                // original stack trace.
                _log.Debug(e, $"Error in BaseServicePipeFactory.CreateBaseService {typeof(T).Name}");
                LogManager.Flush();
                throw;
            }
        }

        public static bool ConnectToBaseService<I>(string serviceKey, out ChannelFactory<I> factory, out I service) where I : IBaseService
        {
            return ConnectToBaseService<I>(DEFAULT_BASE_URL, serviceKey, out factory, out service);
        }

        /// <summary>
        /// Returns true with an open factory and a channel that has answered TestConnection.
        /// Returns false once failed attempts have gone on longer than LoadBaseTimeout_sec (default
        /// 60 s). On false the out values are not reset and can still hold the last aborted factory
        /// and its channel.
        /// </summary>
        public static bool ConnectToBaseService<I>(string baseUrl, string serviceKey, out ChannelFactory<I> factory, out I service)
            where I : IBaseService
        {
            factory = null;
            service = default(I);
            
            int sendTimeout;

            try
            {
                sendTimeout = GlobalSettings.Settings.ReadSetting<int>("ZennoPoster", "Threads", "BasePipeTimeout", 30);
                // Example: 45 becomes 90 s, while 0 or -5 falls back to 30 and then becomes 60 s.
                // A failed read also gives 60 s.
                if (sendTimeout <= 0)
                {
                    sendTimeout = 30;
                }

                // Умножаем на 2, так как формат выше (MaxConnectionAttempts) это число попыток, 
                // а в нашем случае время на попытку соединения + время неактивности (оба * MaxConnectionAttempts)
                sendTimeout *= 2;
            }
            catch
            {
                sendTimeout = 60;
            }

            int bufferSize = GlobalSettings.Settings
                                           .ReadSetting<int>("ZennoPoster",
                                                             "Threads",
                                                             "MaxBufferSize",
                                                             10485760); // 10Mb

            int loadBaseTimeoutSec = GlobalSettings.Settings
                                                   .ReadSetting<int>("ZennoPoster",
                                                                     "Instance",
                                                                     "LoadBaseTimeout_sec",
                                                                     60);

            NetNamedPipeBinding binding = new NetNamedPipeBinding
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
                SendTimeout = new TimeSpan(0, 0, sendTimeout),
            };

            // The window starts before the first attempt and is checked only after a failure. An
            // attempt already under way runs to its own timeout, so the total wait can go past the
            // window by that much.
            DateTime waitTimestamp = DateTime.Now;
            while (true)
            {
                try
                {
                    factory = new ChannelFactory<I>(binding, new EndpointAddress(baseUrl + serviceKey + "/BaseEndPoint/" + serviceKey));
                    service = factory.CreateChannel();

                    // Это собственно, то ожидание, которое меня интересует - ожидание завершения загрузки начальной странциы браузера  
                    ((IContextChannel)service).OperationTimeout = new TimeSpan(0,
                                                            0,
                                                            GlobalSettings.InstanceCommandTimeout,
                                                            0);
                    // Creating a channel does not contact the host, so this round trip is what
                    // proves the host is listening. TimeSpan(0, 0, x, 0) above means
                    // InstanceCommandTimeout minutes.
                    service.TestConnection(); // проверка связи

                    break;
                }
                catch (Exception e)
                {
                    _log.Trace(e, $"Waiting connection to {typeof(I).Name}");
                    // Abort, unlike Close, tears down a faulted factory without throwing. A new
                    // factory is built on the next pass.
                    factory?.Abort();

                    if ((DateTime.Now - waitTimestamp).TotalSeconds > loadBaseTimeoutSec)
                    {
                        _log.Error(e, $"Error connect to {typeof(I).Name}");
                        return false;
                    }

                    Thread.Sleep(_rnd.Next(1000, 1500));
                }
            }

            return true;
        }
    }
}
