/*
 * Registers MetricsStaticInfo as the shared IMetricsStaticInfo. The global:: prefix stops
 * OpenMetrics resolving to CyneRex.OpenMetrics.
 */
using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.OpenMetrics.Metrics;

public static class ServiceCollectionExtension
{
    public static IServiceCollection AddMetricsStaticInfo(this IServiceCollection services)
    {
        services.AddSingleton<global::OpenMetrics.Metrics.IMetricsStaticInfo, global::OpenMetrics.Metrics.MetricsStaticInfo>();

        return services;
    }
}
