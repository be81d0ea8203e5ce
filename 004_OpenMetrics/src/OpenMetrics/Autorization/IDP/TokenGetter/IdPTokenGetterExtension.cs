/*
 * Registers a named HttpClient aimed at the IdP URI and a scoped ITokenProvider built on it. The
 * caller's builder callback runs before the handler lifetime is set. Each scope gets its own
 * IdPTokenGetter.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;

namespace CyneRex.OpenMetrics.Autorization;

/* establishes necessary services and configurations */
public static class IdPTokenGetterExtension
{
    public static IServiceCollection AddIdPTokenGetter(this IServiceCollection services, IdPOptions options, Action<IHttpClientBuilder> httpClientBuilderOptions = null)
    {
        // The lambda captures options, so options.Uri is read whenever a client is created.
        var clientBuilder = services.AddHttpClient(ResourceLoader.GetString(1226881546), httpClient => httpClient.BaseAddress = options.Uri);

        if (httpClientBuilderOptions != null)
        {
            httpClientBuilderOptions(clientBuilder);
        }

        clientBuilder.SetHandlerLifetime(options.handlerLifetime);
        services.AddScoped<ITokenProvider>(s => {
            // This name must match the registration above, or the client lacks that base address.
            var httpClient = s.GetRequiredService<IHttpClientFactory>().CreateClient(ResourceLoader.GetString(1226881546));
            return new IdPTokenGetter(httpClient, s.GetRequiredService<ITokenEndpointResolver>());
        });

        return services;
    }
}
