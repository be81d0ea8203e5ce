/*
 * Subscribes a meter provider to the hardware and software diagnostics meters by their names, so
 * their instruments are collected.
 */
using OpenTelemetry.Metrics;

namespace OpenMetrics.Meters;

public static class MeterProviderBuilderExtension
{
    public static MeterProviderBuilder
        AddDiagnosticsHardwareInfoMetrics(this MeterProviderBuilder builder) =>
            builder.AddMeter(DiagnosticsHardwareMetrics.Meter.Name);

    public static MeterProviderBuilder
        AddDiagnosticsSoftwareMetrics(this MeterProviderBuilder builder) =>
            builder.AddMeter(DiagnosticsSoftwareMetrics.Meter.Name);
}
