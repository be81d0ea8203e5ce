/*
 * Writes "objectId - message" lines at Info level through the class's NLog logger.
 */
namespace HttpExecutor
{
    using global::NLog;

    public sealed class HttpLogger
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public void Write(int objectId, string message) => Logger.Info("{0} - {1}", objectId, message);

    }
}
