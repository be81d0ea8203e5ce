/*
 * Configures OpenTelemetry metrics exported over OTLP with HTTP/protobuf to a caller-supplied
 * endpoint. The hardware and software diagnostics meters are subscribed before the caller's
 * callback adds more.
 */
using Microsoft.Extensions.DependencyInjection;
using OpenMetrics.Meters;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using System;

namespace CyneRex.OpenMetrics.Otlp;

public static class ServiceCollectionOtlpExtension
{
    public static IServiceCollection AddOtlpMetrics(this IServiceCollection services, Func<string> url, Action<MeterProviderBuilder> configure)
    {
        services.AddOpenTelemetry().WithMetrics(builder =>
        {
            builder.AddOtlpExporter((exporterOptions, readerOptions) =>
            {
                exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf;
                // url is invoked inside the exporter options callback; a null delegate gives new
                // Uri(null), which throws.
                exporterOptions.Endpoint = new Uri(url?.Invoke());
            }).AddDiagnosticsHardwareInfoMetrics().AddDiagnosticsSoftwareMetrics();

            // Runs after the exporter and built-in meters are added.
            configure(builder);
        });

        return services;
    }
}
