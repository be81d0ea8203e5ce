// Replacement for Extreme.Net (not served here): only what part 005 calls. ProxyHandler is .NET's own
// HttpClientHandler; the only proxy client called, NoProxyClient, connects directly. Cookies are not kept:
// the Cookie header a request carries is sent as it is.
using System.Net.Http;

namespace Extreme.Net
{
    public abstract class ProxyClient
    {
    }

    public class NoProxyClient : ProxyClient
    {
    }

    public class ProxyHandler : HttpClientHandler
    {
        public ProxyHandler(ProxyClient proxyClient)
        {
            UseCookies = false;
            UseProxy = false;
        }
    }
}
