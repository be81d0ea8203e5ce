// Replacement for the Chilkat .NET HTTP component (commercial, not served here): only the members part 005 calls,
// doing real HTTP by handing on to .NET's HttpClient. Keeps its request headers and its in-memory cookies between
// requests, as a pooled client does; sends through the HTTP proxy ProxyDomain:ProxyPort names, when one is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Chilkat
{
    public class HttpResponse
    {
        public int StatusCode { get; internal set; }

        /// <summary>Status line and header lines, separated by CRLF.</summary>
        public string Header { get; internal set; }

        /// <summary>The body (empty when it was streamed to StreamResponseBodyPath).</summary>
        public byte[] Body { get; internal set; }
    }

    public class Http : IDisposable
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CookieContainer _cookies = new CookieContainer();
        private HttpClient _client;
        private string _clientProxy;

        public string UserAgent { get; set; }

        /// <summary>Seconds.</summary>
        public int ReadTimeout { get; set; } = 30;

        /// <summary>When set, the next response body is written to this file.</summary>
        public string StreamResponseBodyPath { get; set; }

        public string LastErrorText { get; private set; }

        /// <summary>The HTTP proxy's host (null or empty: none).</summary>
        public string ProxyDomain { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyLogin { get; set; }

        public string ProxyPassword { get; set; }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public void ClearHeaders() => _headers.Clear();

        public void ClearInMemoryCookies() => _cookies = new CookieContainer();

        public void CloseAllConnections()
        {
            _client?.Dispose();
            _client = null;
        }

        public void Dispose() => CloseAllConnections();

        /// <summary>Sends verb to url with the body (null: none); null when it fails (LastErrorText says why).</summary>
        public HttpResponse HttpBinary(string verb, string url, byte[] body, string contentType)
        {
            try
            {
                string proxy = string.IsNullOrEmpty(ProxyDomain) ? null : $"{ProxyDomain}:{ProxyPort}:{ProxyLogin}:{ProxyPassword}";
                if (_client == null || _clientProxy != proxy)
                {
                    CloseAllConnections();
                    var handler = new HttpClientHandler { UseCookies = false };
                    if (proxy != null)
                    {
                        handler.Proxy = new WebProxy(ProxyDomain, ProxyPort)
                        {
                            Credentials = string.IsNullOrEmpty(ProxyLogin) ? null : new NetworkCredential(ProxyLogin, ProxyPassword)
                        };
                    }
                    _client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    _clientProxy = proxy;
                }
                var uri = new Uri(url);
                var request = new HttpRequestMessage(new HttpMethod(verb), uri);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                }
                foreach (var header in _headers.Where(h => !h.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase)))
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (!string.IsNullOrEmpty(UserAgent))
                {
                    request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                }
                var cookies = string.Join("; ", new[] { _cookies.GetCookieHeader(uri), _headers.TryGetValue("Cookie", out var c) ? c : null }.Where(s => !string.IsNullOrEmpty(s)));
                if (cookies.Length > 0)
                {
                    request.Headers.TryAddWithoutValidation("Cookie", cookies);
                }

                using (var timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(ReadTimeout)))
                using (var response = _client.SendAsync(request, timeout.Token).GetAwaiter().GetResult())
                {
                    var header = new StringBuilder($"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                    {
                        foreach (var value in h.Value)
                        {
                            header.Append("\r\n").Append(h.Key).Append(": ").Append(value);
                            if (h.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
                            {
                                _cookies.SetCookies(uri, value);
                            }
                        }
                    }
                    byte[] data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!string.IsNullOrEmpty(StreamResponseBodyPath))
                    {
                        File.WriteAllBytes(StreamResponseBodyPath, data);
                        data = new byte[0];
                    }
                    return new HttpResponse { StatusCode = (int)response.StatusCode, Header = header.ToString(), Body = data };
                }
            }
            catch (Exception e)
            {
                LastErrorText = e is System.Threading.Tasks.TaskCanceledException ? "timeout" : (e.InnerException ?? e).Message;
                return null;
            }
        }
    }
}
