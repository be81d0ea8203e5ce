/*
 * Registers the Amplitude upload pipeline: a singleton event queue and producer, a typed
 * HttpClient with a fixed base address, and a collector whose options carry an API key. A hosted
 * BatchUploadService is added with its timing factors. The address and key are loaded once, at
 * registration.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace CyneRex.OpenMetrics.Amplitude;

public static class ServiceCollectionAmplitudeExtension
{
    public static IServiceCollection UseAmplitudeMetricsServices(this IServiceCollection services)
    {
        // Uri(string) throws at startup if the loaded text is not an absolute URI.
        var address = new Uri(ResourceLoader.GetString(1226881914));
        var apiKey = ResourceLoader.GetString(1226881879);

        /* entities collectors` providers */
        services.AddSingleton<AmplitudeEventQueue>();
        services.AddSingleton<IAmplitudeProducer, AmplitudeProducer>();
        services.AddHttpClient<AmplitudeHttpClient>()
            .ConfigureHttpClient((httpClient) => httpClient.BaseAddress = address);

        /* create shared options container */
        services.AddSingleton<AmplitudeMetricsCollector>().Configure<AmplitudeOptions>((configuration) => configuration.UseApiKey(apiKey));
        /* and nice entry point to execute the collectors` pipeline */
        services.AddHostedService<BatchUploadService>().Configure<BatchUploadOptions>(options => 
        {
            options.UseWorkingFactor(30);
            options.UseExecutionFactor(120);
            options.UseIntervalFactor(30);
        });

        return services;
    }
}
