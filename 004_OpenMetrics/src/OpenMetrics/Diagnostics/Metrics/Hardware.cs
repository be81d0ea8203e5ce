/*
 * Exposes one shared Meter and one long counter created from it, both named through ResourceLoader
 * strings.
 */
using System.Diagnostics.Metrics;

namespace OpenMetrics.Meters;

public static class DiagnosticsHardwareMetrics
{
    public const string ServiceName = "Hardware";
    public static readonly Meter Meter = new(ResourceLoader.GetString(1226881353));

    public static readonly Counter<long> HardwareInfo =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881370));
}
