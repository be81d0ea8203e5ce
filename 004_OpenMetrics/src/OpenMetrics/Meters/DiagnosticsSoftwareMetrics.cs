/*
 * Holds one process-wide Meter and seven long counters created from it, each named by a
 * ResourceLoader string. Static readonly fields initialize in textual order, so Meter exists
 * before the counters call CreateCounter on it. Providers collect these counters by subscribing to
 * Meter.Name.
 */
using System.Diagnostics.Metrics;

namespace OpenMetrics.Meters;

public static class DiagnosticsSoftwareMetrics
{
    public const string ServiceName = "Software";
    public static readonly Meter Meter = new(ResourceLoader.GetString(1226881455));

    public static readonly Counter<long> SelectAction =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881464));

    public static readonly Counter<long> RecordAction =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881421));

    public static readonly Counter<long> AddAction =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881426));

    public static readonly Counter<long> Tool =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881506));

    public static readonly Counter<long> BrowserTool =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881523));

    public static readonly Counter<long> SettingsPage =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881477));

    public static readonly Counter<long> ExecuteAction =
        Meter.CreateCounter<long>(ResourceLoader.GetString(1226881070));
}
