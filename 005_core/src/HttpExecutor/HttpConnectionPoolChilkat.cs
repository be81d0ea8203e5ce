/*
 * Pools Chilkat Http clients under a key made of thread id, proxy, target host, user-agent prefix
 * and proxy credentials, so that a worker thread can reuse a keep-alive client. GetHttp hands out
 * an idle pooled client, or adds a new one under the key. If that keyed slot is busy, it creates
 * an extra client under a random GUID key. ReturnHttp marks a pooled client idle again, or closes
 * a client whose key is not in the pool. A per-thread list of keys lets
 * CloseConnectionsForCurrentThread close a thread's pooled clients, and a 30-second timer reloads
 * settings and closes clients idle past the configured seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Chilkat;
using static Global.GlobalSettings;
using NLog;

namespace HttpExecutor
{
	public sealed class HttpConnectionPoolChilkat
	{
		/// <summary>
		/// When false, nothing is pooled: GetHttp always builds a new client and ReturnHttp closes
		/// and disposes it. LoadConfig rereads it on every timer tick.
		/// </summary>
		private bool UseKeepAlive;
		private int keepAliveIdleSec;
		private readonly Timer idleChecker;

		/// <summary>
		/// Settings load before the timer starts, and the first tick comes 30 seconds later and
		/// then every 30 seconds.
		/// </summary>
		private HttpConnectionPoolChilkat()
		{
			LoadConfig();
			idleChecker = new Timer(IdleCheckCallback, null, 30000, 30000);
		}

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first callers of
		/// Instance all get one shared pool.
		/// </summary>
		private static readonly Lazy<HttpConnectionPoolChilkat> _lazyInstance = new Lazy<HttpConnectionPoolChilkat>(() => new HttpConnectionPoolChilkat());

		public static HttpConnectionPoolChilkat Instance
		{
			get { return _lazyInstance.Value; }
		}

		/// <summary>
		/// Holds both in-use and idle pooled clients by pool key; only the in-use flag tells them
		/// apart.
		/// </summary>
		private readonly ConcurrentDictionary<string, HttpConnectionObject> releasedConnections = new ConcurrentDictionary<string, HttpConnectionObject>();
		/// <summary>
		/// Maps a thread id to the keys built or created for that thread, including GUID keys. Each
		/// list is locked on its own.
		/// </summary>
		private readonly ConcurrentDictionary<int, List<string>> ThreadToConnections = new ConcurrentDictionary<int, List<string>>();

		public HttpConnectionObject GetHttp(Global.Browser.ParseData data)
		{
			try
			{
				int threadKey = data.ThreadId;
				if (!UseKeepAlive)
				{
					return CreateNewConnectionObject();
				}
				// Build consistent key: thread + proxy
				string connectionKey = BuildConnectionKey(data.ProxyAddress + ":" + data.ProxyPort.ToString(), data.TargetAddress, data.UserAgent, threadKey, data.ProxyLogin, data.ProxyPassword);

				HttpConnectionObject httpConnectionObject;

				lock (_lockObject)
				{
					// The lookup and the in-use check run under _lockObject, so two threads cannot
					// both claim the same idle client.
					if (releasedConnections.TryGetValue(connectionKey, out httpConnectionObject))
					{
						// Если в пуле есть свободное соединение - используем
						if (!httpConnectionObject.IsInUse())
						{
							httpConnectionObject.SetInUse(true);
							return httpConnectionObject;
						}
						// Занято — fallthrough к fresh
					}
					else
					{
						// нет в пуле — создаём и кладём
						httpConnectionObject = CreateNewConnectionObject(threadKey, connectionKey);
						if (TryAddToPool(httpConnectionObject))
						{
							httpConnectionObject.SetInUse(true);
							return httpConnectionObject;
						}
						// при гонке — fallthrough к fresh
					}
				}

				// Слот по ключу недоступен — создаём новый и пробуем добавить
				{
					// The GUID key goes into the thread's list so thread cleanup can find it. If
					// the pool is full and the add fails, the client is still returned, and
					// ReturnHttp later closes it because its key is not in the pool.
					string randomKey = Guid.NewGuid().ToString();
					var fresh = CreateNewConnectionObject(threadKey, randomKey); // ключ не важен
					fresh.SetInUse(true);
					var keysForThread = ThreadToConnections.GetOrAdd(threadKey, _ => new List<string>());
					lock (keysForThread)
					{
						keysForThread.Add(randomKey);
					}
					TryAddToPool(fresh); // если в гонке не добалось — ок
					return fresh;
				}
			}
			catch (Exception e)
			{
				// Any failure during lookup or pooling still gives the caller a working, unpooled
				// client.
				Log.Debug(e, $"GetHttp caught exception; falling back to fresh unpooled connection");
				return CreateNewConnectionObject();
			}
		}

		public void ReturnHttp(HttpConnectionObject httpConnectionObject, Global.Browser.ParseData data)
		{
			Chilkat.Http http = httpConnectionObject.GetClient();
			try
			{
				// Cookies and a leftover response-body stream path are cleared so the next
				// borrower of this client does not inherit them.
				http.ClearInMemoryCookies();
				if (!String.IsNullOrEmpty(http.StreamResponseBodyPath))
				{
					http.StreamResponseBodyPath = null;
				}

				int threadKey = data.ThreadId;

				if (!UseKeepAlive)
				{
					http.CloseAllConnections();
					http.Dispose();
					return;
				}

				lock (_lockObject)
				{
					string connectionKey = httpConnectionObject.GetPoolKey();

					// A client whose key has already left the pool, through purge or thread
					// cleanup, is closed here. Otherwise it is marked idle with a fresh timestamp,
					// which restarts its idle countdown.
					if (releasedConnections.TryGetValue(connectionKey, out var existing))
					{
						httpConnectionObject.SetInUse(false);
						httpConnectionObject.SetLastUsedTicks(DateTime.Now.Ticks);
					}
					else
					{
						http.CloseAllConnections();
						http.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				// Closing in this path is best effort, and errors from it are swallowed.
				Log.Debug(e, $"Error while returning connection");
				try
				{
					http.CloseAllConnections();
					http.Dispose();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Closes the sibling pool's connections for the thread first. It then removes the thread's
		/// key list and closes every pooled client under those keys, whether that client is in use
		/// or idle.
		/// </summary>
		public void CloseConnectionsForCurrentThread(int threadId)
		{
			HttpConnectionPoolZennoLib.Instance.CloseConnectionsForCurrentThread(threadId);
			try
			{
				List<string> connectionKeys;

				if (!ThreadToConnections.TryRemove(threadId, out connectionKeys))
					return;

				List<string> snapshot = connectionKeys.ToList();
				foreach (var key in snapshot)
				{
					HttpConnectionObject httpConnectionObject;
					if (releasedConnections.TryRemove(key, out httpConnectionObject))
					{
						httpConnectionObject.GetClient().CloseAllConnections();
						httpConnectionObject.GetClient().Dispose();
					}
				}

				snapshot.Clear();
			}
			catch (Exception exception)
			{
				Log.Debug(exception, $"CloseConnectionsForCurrentThread caught exception");
			}
		}

		private string BuildConnectionKey(string proxyUrl, string targetUrl, string userAgent, int threadId, string ProxyLogin, string ProxyPassword)
		{
			try
			{
				Uri uri;
				try
				{
					uri = new Uri(targetUrl);
				}
				catch
				{
					if (!targetUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
					{
						targetUrl = "http://" + targetUrl;
					}

					uri = new Uri(targetUrl);
				}

				targetUrl = uri.Host;
				userAgent = userAgent.Split(new[] { "/", "\\", "\"" }, StringSplitOptions.RemoveEmptyEntries)[0];
			}
			catch (Exception e)
			{
				Log.Trace(e, $"Failed to get the root URL");
			}

			// Key format is id|proxy:port|host|agent|login|password, for example
			// "7|p:8080|h|Mozilla|l|pw".
			string connectionKey = $"{threadId}|{proxyUrl}|{targetUrl}|{userAgent}|{ProxyLogin}|{ProxyPassword}";
			// Thread-keyed index
			var keysForThread = ThreadToConnections.GetOrAdd(threadId, _ => new List<string>());
			lock (keysForThread)
			{
				if (!keysForThread.Contains(connectionKey))
				{
					keysForThread.Add(connectionKey);
				}
			}

			return connectionKey;
		}

		// --------------------- Pool internals ---------------------

		private HttpConnectionObject CreateNewConnectionObject(int threadId = -1, string connectionKey = "")
		{
			// The default arguments mark an unpooled client. Every new object starts not in use,
			// with its creation time as its last-used time.
			var chilkat = new Chilkat.Http();

			var initTime = DateTime.Now;
			HttpConnectionObject httpConnectionObject = new HttpConnectionObject(chilkat, initTime.Ticks, threadId, connectionKey);
			return httpConnectionObject;
		}

		private readonly object _lockObject = new object();
		private int _poolMaxSizeConfigValue;

		private bool TryAddToPool(HttpConnectionObject newItem)
		{
			lock (_lockObject)
			{
				// enforce pool budget if enabled
				if (_poolMaxSizeConfigValue > 0 && releasedConnections.Count >= _poolMaxSizeConfigValue)
				{
					// try to make space by closing the oldest idle ones
					try
					{
						// This frees the oldest idle clients first; for example, a budget of 250
						// with 252 entries closes up to 3. If too few clients are idle, the add
						// below still proceeds past the budget.
						int needToFree = (releasedConnections.Count - _poolMaxSizeConfigValue) + 1;
						foreach (var kv in releasedConnections.Where(p => !p.Value.IsInUse()).OrderBy(p => p.Value.GetLastUsedTicks()).Take(needToFree).ToList())
						{
							CloseIdleObject(kv.Value);
						}
					}
					catch (Exception e)
					{
						Log.Debug(e, $"Pool purge failed");
					}
				}

				return releasedConnections.TryAdd(newItem.GetPoolKey(), newItem);
			}
		}

		private void IdleCheckCallback(object state)
		{
			try
			{
				// prevent reentrancy
				idleChecker.Change(Timeout.Infinite, Timeout.Infinite);
				LoadConfig();
				PurgeIdleConnections();
			}
			catch (Exception ex)
			{
				Log.Trace(ex, $"HttpConnectionPool idle checking failed");
			}
			finally
			{
				// Restarting in finally keeps the checker alive even after a failed pass.
				idleChecker.Change(30000, 30000);
			}
		}

		private void PurgeIdleConnections()
		{
			try
			{
				long now = DateTime.Now.Ticks;
				// With the default 120 seconds, any idle client last used more than 120 seconds
				// ago is closed. In-use clients are never touched here.
				long cutoff = now - (keepAliveIdleSec * TimeSpan.TicksPerSecond);

				lock (_lockObject)
				{
					var candidates = releasedConnections.Values
						.Where(o => !o.IsInUse() && o.GetLastUsedTicks() < cutoff)
						.ToList();

					foreach (var obj in candidates)
					{
						CloseIdleObject(obj);
					}

					candidates.Clear();
				}
			}
			catch (Exception ex)
			{
				Log.Trace(ex, $"PurgeIdleConnections failed");
			}
		}

		/// <summary>
		/// Disposes the client only when this call actually removed it under its key. The key is
		/// then dropped from the thread's list either way.
		/// </summary>
		private void CloseIdleObject(HttpConnectionObject httpConnectionObject)
		{
			// remove from pool
			if (releasedConnections.TryRemove(httpConnectionObject.GetPoolKey(), out _))
			{
				httpConnectionObject.GetClient().CloseAllConnections();
				httpConnectionObject.GetClient().Dispose();
			}

			// remove from threadindex
			int tid = httpConnectionObject.GetThreadId();
			if (ThreadToConnections.TryGetValue(tid, out var lst))
			{
				lock (lst)
				{
					lst.Remove(httpConnectionObject.GetPoolKey());
				}
			}
		}

		private void LoadConfig()
		{
			UseKeepAlive = Settings.ReadSetting<bool>("HttpMonitorSettings", "HttpMonitor", "UseKeepAlive", true, false);
			keepAliveIdleSec = Settings.ReadSetting<int>("HttpMonitorSettings", "HttpMonitor", "KeepAliveIdleSec", 120, false);
			int configValue = Settings.ReadSetting<int>("HttpMonitorSettings", "HttpMonitor", "KeepAliveMaxConnections", 2000, false);
			// Defaults are keep-alive on, 120 idle seconds and 2000 connections. The budget is
			// raised to at least 250, so a zero or negative setting never disables it.
			_poolMaxSizeConfigValue = Math.Max(configValue, 250);
		}

		/// <summary>
		/// Pairs a client with its pool key, owning thread id, last-used ticks and in-use flag. The
		/// flag and the ticks drive both handing out and idle purging.
		/// </summary>
		public sealed class HttpConnectionObject
		{
			private readonly Chilkat.Http httpObject;
			private long lastUsedTicks;
			private readonly int threadId;
			private readonly string connectionKey;
			private bool inUse;

			internal HttpConnectionObject(Chilkat.Http h, long now, int t, string key)
			{
				httpObject = h;
				SetLastUsedTicks(now);
				threadId = t;
				connectionKey = key;
				SetInUse(false);
			}

			internal Chilkat.Http GetClient() => httpObject;
			internal long GetLastUsedTicks() => lastUsedTicks;
			internal void SetLastUsedTicks(long v) => lastUsedTicks = v;
			internal int GetThreadId() => threadId;
			internal string GetPoolKey() => connectionKey;
			internal bool IsInUse() => inUse;
			internal void SetInUse(bool v) => inUse = v;
		}
	}
}
