using System.Net.Sockets;

namespace ScrCpyLib.port_scrcpy.c
{
    internal static class net
    {
        /// <summary>
        /// net_send_all
        /// </summary>
        /// <returns>count of bytes sent</returns>
        internal static int net_send_all(Socket socket, byte[] buf, int len)
        {
            int sent = 0;
            while (sent < len)
            {
                sent += socket.Send(buf, sent, len - sent, SocketFlags.None);
            }
            return sent;
        }
    }
}
