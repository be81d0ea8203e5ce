using System;
using NLog;

namespace ScrCpyLib.port_scrcpy.c
{
    internal static class log
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LOGE
        /// </summary>
        internal class LOGE
        {
            internal LOGE(Exception e, string msg)
            {
                _log.Error(e, msg);
            }
        }
    }
}
