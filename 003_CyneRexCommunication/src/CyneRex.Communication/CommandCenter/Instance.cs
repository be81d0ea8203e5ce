using System;

namespace CyneRex.CommandCenter
{
    /// <summary>
    /// Как инстанс принимает команды
    /// </summary>
    public enum ConnectionType
    {
        Tcp = 0
    }

    /// <summary>
    /// Инстанс, которому командный центр передаёт команды (слушает порт на этой машине)
    /// </summary>
    public class Instance : IDisposable
    {
        public Instance(int startInstancePort, ConnectionType connectionType)
        {
            Address = "127.0.0.1:" + startInstancePort;
            Transfer = new Transfer("127.0.0.1", startInstancePort);
            IsVoid = startInstancePort <= 0;
        }

        public string Address { get; }

        public Transfer Transfer { get; }

        /// <summary>
        /// Инстанса нет (не задан порт или уже освобождён)
        /// </summary>
        public bool IsVoid { get; private set; }

        /// <summary>
        /// Последнее обращение к инстансу не удалось
        /// </summary>
        public bool ErrorDetected { get; private set; }

        public void SetErrorDetected(bool errorDetected)
        {
            ErrorDetected = errorDetected;
        }

        public void Dispose()
        {
            IsVoid = true;
        }
    }
}
