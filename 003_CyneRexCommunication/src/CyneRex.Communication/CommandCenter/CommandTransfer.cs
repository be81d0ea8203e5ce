using System;
using System.Text;

namespace CyneRex.CommandCenter
{
    public static class CommandTransfer
    {
        /// <summary>
        /// Сообщение команды: адрес/команда?имя=значение&amp;... (пары с пустым именем пропускаются)
        /// </summary>
        public static string CreateMessage(string address, string commandID, params string[] args)
        {
            var message = new StringBuilder(address).Append('/').Append(commandID).Append('?');
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (string.IsNullOrEmpty(args[i]))
                {
                    continue;
                }
                message.Append(Uri.EscapeDataString(args[i])).Append('=').Append(Uri.EscapeDataString(args[i + 1] ?? "")).Append('&');
            }
            return message.ToString(0, message.Length - 1);
        }
    }
}
