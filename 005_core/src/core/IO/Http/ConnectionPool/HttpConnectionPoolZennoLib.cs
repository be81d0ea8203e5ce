/*
 * Keeps one process-wide pool of HttpClient instances. Each is keyed by thread id, proxy, target
 * host, the first token of the user agent, and the proxy credentials, so repeated requests with
 * the same parameters reuse one client. A caller takes a client with GetHttp and must hand it back
 * through ReturnHttp, which marks it idle or disposes it; CloseConnectionsForCurrentThread
 * disposes everything recorded for one thread. Two shared maps hold the state: pooled connections
 * by key and keys by thread id. A 30-second timer re-reads the settings and evicts idle
 * connections older than the timeout.
 */
using Extreme.Net;
using Global;
using Global.Browser;
using HttpExecutor;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using static System.DateTime;

namespace HttpExecutor;

public sealed class HttpConnectionPoolZennoLib
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Lazy builds the single instance on first access to Instance and, by default, does so
    /// thread-safely.
    /// </summary>
    private static readonly Lazy<HttpConnectionPoolZennoLib> Lazy = new(() => new HttpConnectionPoolZennoLib());

    public static HttpConnectionPoolZennoLib Instance => Lazy.Value;

    /// <summary>
    /// Pooled connections by key; a key maps to at most one connection, which may be busy or idle.
    /// </summary>
    private readonly ConcurrentDictionary<string, HttpConnectionObject> _activeConnections = new();
    /// <summary>
    /// Keys recorded per thread id so that a thread's connections can be closed together; each list
    /// is locked on itself whenever it is changed.
    /// </summary>
    private readonly ConcurrentDictionary<int, List<string>> _threadConnections = new();
    private bool _enableConnectionPooling;
    private int _connectionTimeoutSeconds;
    private int _poolSizeLimit;
    /// <summary>
    /// Guards the check-then-set of in-use flags, eviction at the size limit and timeout cleanup,
    /// so two callers cannot both claim the same idle connection.
    /// </summary>
    private readonly object _connectionLock = new();
    private Timer _cleanupTimer;

    /// <summary>
    /// Settings are loaded before the first timer tick, which comes 30 seconds later, so GetHttp
    /// can read them right away.
    /// </summary>
    private HttpConnectionPoolZennoLib()
    {
        // Загружаем настройки
        LoadSettings();

        // Запускаем таймер для очистки неиспользуемых соединений
        _cleanupTimer = new Timer(CleanupUnusedConnections, null, TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(30));
    }


    /// <summary>
    /// The client runs over a ProxyHandler wrapping NoProxyClient, with automatic client
    /// certificate selection and a seven-day timeout, and is stamped as last used now.
    /// </summary>
    private HttpConnectionObject CreateHttpConnectionObject(ParseData data, string uniqueId)
    {
        Extreme.Net.ProxyHandler handler = new Extreme.Net.ProxyHandler(new Extreme.Net.NoProxyClient());
        handler.ClientCertificateOptions = ClientCertificateOption.Automatic;
        HttpClient httpClient = new HttpClient(handler);
        httpClient.Timeout = TimeSpan.FromDays(7.0);
        return new HttpConnectionObject(httpClient, handler, DateTime.Now.Ticks, data.ThreadId, uniqueId);
    }

    /// <summary>
    /// Получает HttpClient из пула или создает новый
    /// </summary>
    public HttpConnectionObject GetHttp(ParseData data)
    {
        try
        {
            int threadId = data.ThreadId;

            // Если пулинг отключен, создаем новый HttpClient
            if (!_enableConnectionPooling)
                return CreateHttpConnectionObject(data, string.Empty);

            // Создаем уникальный идентификатор для этого вызова
            var proxy = data.ProxyAddress + ":" + data.ProxyPort.ToString();
            string uniqueId = this.CreateConnectionKey(proxy, data.TargetAddress, data.UserAgent, threadId, data.ProxyLogin, data.ProxyPassword);

            HttpConnectionObject connection;
            // Lookup, claim and insert share one lock. If the key exists but its connection is
            // busy, neither branch returns, and control falls through to build a separate
            // connection below.
            lock (this._connectionLock)
            {
                // Пытаемся найти доступное соединение
                if (this._activeConnections.TryGetValue(uniqueId, out connection))
                {
                    if (!connection.IsInUse())
                    {
                        connection.SetInUse(true);
                        return connection;
                    }
                }
                else
                {
                    // Создаем новый HttpClient
                    connection = this.CreateHttpConnectionObject(data, uniqueId);


                    // Пробуем добавить в пул
                    if (this.TryAddToPool(connection))
                    {
                        connection.SetInUse(true);
                        return connection;
                    }
                }
            }
            
            // Reached when the keyed connection is busy or could not be added. A GUID key keeps
            // this extra client apart from the keyed one, and listing it under the thread lets
            // CloseConnectionsForCurrentThread dispose it too. The result of TryAddToPool is
            // ignored, so the connection is returned either way.
            connection = this.CreateHttpConnectionObject(data, System.Guid.NewGuid().ToString());
            connection.SetInUse(true);
            List<string> keys = this._threadConnections.GetOrAdd(threadId, new List<string>());
            lock (keys)
                keys.Add(connection.GetKey());
            this.TryAddToPool(connection);
            return connection;
            
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "ОШИБКА HTTPMANAGER НА 630 СТРОКЕ 3");
        }

        // Any failure falls back to an unpooled client with an empty key, which ReturnHttp
        // disposes because no pooled entry carries that key.
        return this.CreateHttpConnectionObject(data, string.Empty);
    }

    /// <summary>
    /// Adds the connection under the lock, first evicting the least recently used idle connections
    /// when the pool is at its limit. It returns false only when the key is already present.
    /// </summary>
    private bool TryAddToPool(HttpConnectionObject connection)
    {
        lock (this._connectionLock)
        {
            
                        // Проверяем, не превышен ли лимит пула
            if (this._poolSizeLimit > 0 && this._activeConnections.Count >= this._poolSizeLimit)
            {
                // Пытаемся очистить неиспользуемые соединения
                try
                {
                    // With a limit of 250 and 252 entries, this takes the 3 oldest idle ones,
                    // leaving 249, so the new entry makes 250. If fewer idle connections exist,
                    // fewer are removed and the pool grows past the limit.
                    var connectionsToRemove = this._activeConnections
                        .Where(kvp => !kvp.Value.IsInUse())
                        .OrderBy(kvp => kvp.Value.GetLastUsedTicks())
                        .Take(this._activeConnections.Count - this._poolSizeLimit + 1)
                        .ToList();

                    foreach (var connectionToRemove in connectionsToRemove)
                    {
                        this.RemoveConnection(connectionToRemove.Value);
                    }
                }
                catch (Exception _ex)
                {
                    Logger.Debug(_ex, "ОШИБКА HTTPMANAGER НА 597 СТРОКЕ 2");
                }
            }

            return this._activeConnections.TryAdd(connection.GetKey(), connection);
        }

    }

    /// <summary>
    /// Возвращает HttpClient в пул или закрывает его
    /// </summary>
    public void ReturnHttp(HttpConnectionObject httpConnectionObject, ParseData data)
    {
        object hashCode;
        bool lockTaken;
        try
        {
            _ = data.ThreadId;
            // The timer re-reads the pooling flag, so this branch follows the current setting, not
            // the one in force when the connection was taken.
            if (!this._enableConnectionPooling)
            {
                httpConnectionObject.GetHttpClient().Dispose();
                httpConnectionObject.GetProxyHandler()?.Dispose();
                return;
            }


            // Returns are matched by key only. A connection whose key is no longer pooled, because
            // it was evicted, closed for its thread or created with an empty key, is disposed
            // rather than kept.
            string uniqueId = httpConnectionObject.GetKey();
           
            hashCode = this._connectionLock;
            lockTaken = false;


            try
            {
                // Monitor.Enter with lockTaken is the expanded form of lock; the finally block
                // releases only a lock that was actually acquired.
                Monitor.Enter(hashCode, ref lockTaken);
                if (this._activeConnections.TryGetValue(uniqueId,
                        out HttpConnectionObject _activeConnection))
                {
                    httpConnectionObject.SetInUse(false);
                    // Refreshing the last-used time restarts the idle timeout that
                    // CleanupExpiredConnections measures.
                    httpConnectionObject.SetLastUsedTicks(DateTime.Now.Ticks);
                }
                else
                {
                    httpConnectionObject.GetHttpClient().Dispose();
                    httpConnectionObject.GetProxyHandler()?.Dispose();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(hashCode);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "ОШИБКА HTTPMANAGER НА 268 СТРОКЕ 4");
            // В случае ошибки закрываем HttpClient
            try
            {
                // Disposal errors in this fallback are swallowed, so ReturnHttp never throws.
                httpConnectionObject.GetHttpClient().Dispose();
                httpConnectionObject.GetProxyHandler()?.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Принудительно закрывает все соединения для потока
    /// </summary>
    public void CloseConnectionsForCurrentThread(int threadId)
    {
        try
        {
            List<string> list;
            // TryRemove detaches the thread's list atomically, so keys recorded afterwards start a
            // new list. A thread with no list returns at once.
            if (!this._threadConnections.TryRemove(threadId, out list))
                list = null;
            if (list == null)
                return;
            List<string> connectionsCopy = list.ToList();
            foreach (var idToRemove in connectionsCopy)
            {
                HttpConnectionObject _activeConnection;
                // Connections are removed and disposed whether or not they are in use, and without
                // taking _connectionLock.
                if (this._activeConnections.TryRemove(idToRemove, out _activeConnection))
                {
                    try
                    {
                        _activeConnection.GetHttpClient()?.Dispose();
                        _activeConnection.GetProxyHandler()?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex, "ОШИБКА HTTPMANAGER НА 293 СТРОКЕ 5");
                    }
                }
            }

            connectionsCopy.Clear();
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "ОШИБКА HTTPMANAGER НА 281 СТРОКЕ 6");
        }
    }

    /// <summary>
    /// Reduces the target to its host and the user agent to its first token, so requests to
    /// different paths of one site share a key.
    /// </summary>
    private string CreateConnectionKey(
        string clientHost,
        string targetHost,
        string userAgent,
        int threadId,
        string proxyLogin,
        string proxyPassword)
    {
        Uri uri;
        try
        {
            try
            {
                // Уровень 1: Пробуем создать URI как есть (предполагаем, что протокол предоставлен)
                uri = new Uri(targetHost);
            }
            catch
            {
                // Уровень 2: Пробуем с префиксом https://
                if (!targetHost.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    targetHost = "https://" + targetHost;
                uri = new Uri(targetHost);
            }

            targetHost = uri.Host;
            // "Mozilla/5.0 (X11; Linux)" split on ";", "/" and "," keeps only "Mozilla".
            userAgent = userAgent.Split(new string[3] { ";", "/", "," }, StringSplitOptions.RemoveEmptyEntries)[0];
        }
        catch (Exception ex)
        {
            // If parsing or splitting throws, for example on a null user agent or a host that
            // still fails to parse, the key is built from whatever values were reached.
            Logger.Trace(ex, "ОШИБКА HTTPMANAGER НА 493 СТРОКЕ 7");
        }

        // string.Join writes null parts as empty strings, so a missing login still yields a key.
        string key =
            string.Join("|", threadId, clientHost, targetHost, userAgent, proxyLogin, proxyPassword);
        List<string> list = this._threadConnections.GetOrAdd(threadId, new List<string>());
        lock (list)
        {
            if (!list.Contains(key))
                list.Add(key);
        }

        return key;
    }

    private void CleanupUnusedConnections(object state)
    {
        try
        {
            // Change(-1, -1) stops the timer so that a slow run cannot overlap the next tick; the
            // finally block re-arms it at 30 seconds.
            _cleanupTimer.Change(-1, -1);

            this.LoadSettings();
            this.CleanupExpiredConnections();

        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "ОШИБКА HTTPMANAGER НА 381 СТРОКЕ 8");
        }
        finally
        {
            _cleanupTimer.Change(30000,30000);
        }

    }

    private void CleanupExpiredConnections()
    {
        var now = DateTime.Now;

        try
        {
            // With the default of 120 seconds, 120 × 10,000,000 ticks are subtracted from now.
            // Only idle connections last used before that point are removed.
            var timeoutTicks = now.Ticks - this._connectionTimeoutSeconds * TimeSpan.TicksPerSecond;
            lock (this._connectionLock)
            {
                var connectionsToRemove = this._activeConnections.Values
                    .Where(c => !c.IsInUse() && c.GetLastUsedTicks() < timeoutTicks)
                    .ToList();

                foreach (var connectionToRemove in connectionsToRemove)
                    this.RemoveConnection(connectionToRemove);

                connectionsToRemove.Clear();
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "ОШИБКА HTTPMANAGER НА 519 СТРОКЕ 10");
        }
    }

    /// <summary>
    /// Disposes only when this call removed the entry, so a connection already taken out elsewhere
    /// is not disposed here again. The key is dropped from the thread's list either way. Callers
    /// hold _connectionLock.
    /// </summary>
    private void RemoveConnection(HttpConnectionObject connection)
    {
        HttpConnectionObject _activeConnection;
        if (this._activeConnections.TryRemove(connection.GetKey(), out _activeConnection))
        {
            connection.GetHttpClient().Dispose();
            connection.GetProxyHandler()?.Dispose();
            
        }

        int connectThreadId = connection.GetThreadId();
        List<string> list;
        if (!this._threadConnections.TryGetValue(connectThreadId, out list))
            return;
        lock (list)
            list.Remove(connection.GetKey());
    }

    private void LoadSettings()
    {
        this._enableConnectionPooling = GlobalSettings.Settings.ReadSetting<bool>(
            "HttpSettings", "ConnectionPooling", "EnableConnectionPooling", true, false);
        this._connectionTimeoutSeconds = GlobalSettings.Settings.ReadSetting<int>(
            "HttpSettings", "ConnectionPooling", "ConnectionTimeoutSeconds", 120, false);
        var poolSizeLimit =     GlobalSettings.Settings.ReadSetting<int>(
           "HttpSettings", "ConnectionPooling", "PoolSizeLimit", 2000, false);
        // A configured limit below 250 is raised to 250; for example, 100 becomes 250, so the
        // greater-than-zero check in TryAddToPool always passes.
        this._poolSizeLimit = Math.Max(poolSizeLimit, 250);
    }

    /// <summary>
    /// Holds one client with its handler, the owning thread id, the pool key and the in-use flag.
    /// These are plain fields with no synchronisation of their own.
    /// </summary>
    public sealed class HttpConnectionObject
    {
        private HttpClient _httpClient;
        private Extreme.Net.ProxyHandler _proxyHandler;
        private long _lastUsedTicks;
        private readonly int _threadId;
        private readonly string _key;
        private bool _inUse;

        internal HttpConnectionObject(HttpClient httpClient, Extreme.Net.ProxyHandler proxyHandler, long lastUsedTicks, int threadId, string key)
        {
            SetHttpClient(httpClient);
            SetProxyHandler(proxyHandler);
            SetLastUsedTicks(lastUsedTicks);
            _threadId = threadId;
            _key = key;
            SetInUse(false);
        }

        internal HttpClient GetHttpClient() => _httpClient;

        internal void SetHttpClient(HttpClient httpClient) => _httpClient = httpClient;

        internal Extreme.Net.ProxyHandler GetProxyHandler() => _proxyHandler;

        internal void SetProxyHandler(Extreme.Net.ProxyHandler proxyHandler) => _proxyHandler = proxyHandler;

        internal long GetLastUsedTicks() => _lastUsedTicks;

        internal void SetLastUsedTicks(long ticks) => _lastUsedTicks = ticks;

        internal int GetThreadId() => _threadId;

        internal string GetKey() => _key;

        internal bool IsInUse() => _inUse;

        internal void SetInUse(bool inUse) => _inUse = inUse;
    }
}
