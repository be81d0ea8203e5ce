/*
 * Registers the pieces for getting identity-provider tokens and attaching them to outgoing
 * requests. AddOAuth wires endpoint resolution, a status-code handler on the token client, a
 * memory cache and TokenProvider. AddOtlpAuth puts AuthTokenHandler on a named HttpClient.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace CyneRex.OpenMetrics.Autorization;

public static class ServiceCollectionAuthExtension
{
    public static IServiceCollection AddOAuth(this IServiceCollection services, Func<string> url)
    {
        services.AddSingleton<ITokenEndpointResolver, TokenEndpointResolver>();
        services.AddTransient<StatusCodeHandler>();

        var options = new IdPOptions();
        // url is invoked once, at registration; a null delegate passes null to the Uri
        // constructor, which throws.
        options.SetUri(new Uri(url?.Invoke()));
        // StatusCodeHandler is resolved from the container when this client's handler chain is
        // built, so its registration above is required.
        services.AddIdPTokenGetter(options, (httpBuilder) => httpBuilder.AddHttpMessageHandler<StatusCodeHandler>());

        services.AddMemoryCache();
        services.AddSingleton<ITokenGenerator, TokenProvider>();

        return services;
    }

    public static IServiceCollection AddOtlpAuth(this IServiceCollection services)
    {
        services
            .AddTransient<AuthTokenHandler>()
            .AddHttpClient(ResourceLoader.GetString(1226881565))
            .AddHttpMessageHandler<AuthTokenHandler>();

        return services;
    }
}
