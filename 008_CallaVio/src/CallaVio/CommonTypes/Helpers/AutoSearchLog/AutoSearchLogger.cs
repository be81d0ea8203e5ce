/*
 * Forwards messages to an NLog logger only while IsActive is true, so an instance logs nothing
 * until a caller switches it on.
 */
using NLog;

namespace CommonTypes.Helpers.AutoSearchLog
{
    /// <summary>
    /// 自动搜索日志记录器
    /// </summary>
    public class AutoSearchLogger
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AutoSearchLogger()
        {
            IsActive = false;
        }

        /// <summary>
        /// Static, so every instance shares one logger, while each instance's IsActive gates only
        /// its own calls.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 设置日志记录器状态，只有为True状态下才会记录日志
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="message">日志信息</param>
        public void Write(string message)
        {
            if (IsActive)
            {
                _log.Info(message);
            }
        }

        /// <summary>
        /// Same gate as Write, but logs at Trace level.
        /// </summary>
        public void Trace(string message)
        {
            if (IsActive)
            {
                _log.Trace(message);
            }
        }
    }
}
