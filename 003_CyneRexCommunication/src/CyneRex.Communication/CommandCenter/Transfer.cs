using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Global;
using NLog;

namespace CyneRex.CommandCenter
{
    /// <summary>
    /// Передача команды инстансу и ожидание ответа (строки с префиксом длины, UTF-8)
    /// </summary>
    public class Transfer
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private readonly string _host;
        private readonly int _port;

        public Transfer(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public string Address => _host + ":" + _port;

        /// <summary>
        /// Последняя ошибка передачи
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Отправить команду и дождаться ответа в пределах таймаута команды
        /// </summary>
        /// <returns>ответ или null при ошибке</returns>
        public string SendMessageWait(string message, out bool timeoutExceeded)
        {
            timeoutExceeded = false;
            LastError = null;
            try
            {
                using (var client = new TcpClient())
                {
                    int timeout = (int)TimeSpan.FromMinutes(GlobalSettings.InstanceCommandTimeout).TotalMilliseconds;
                    client.SendTimeout = timeout;
                    client.ReceiveTimeout = timeout;
                    client.Connect(_host, _port);
                    using (var stream = client.GetStream())
                    using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                    using (var reader = new BinaryReader(stream, Encoding.UTF8))
                    {
                        writer.Write(message);
                        writer.Flush();
                        return reader.ReadString();
                    }
                }
            }
            catch (Exception e)
            {
                timeoutExceeded = (e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut;
                LastError = e.Message;
                _log.Debug(e, $"SendMessageWait {Address}");
                return null;
            }
        }
    }
}
