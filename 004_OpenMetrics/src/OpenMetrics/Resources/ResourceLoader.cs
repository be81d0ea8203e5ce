using System.Collections.Generic;
using System.Reflection;

/// <summary>
///     The part's string table.
/// </summary>
internal static class ResourceLoader
{
    private static readonly IReadOnlyDictionary<int, string> Strings = new Dictionary<int, string>
    {
        { 1226881391, "No active request scope: the values are written as logger scopes and may be missing from the request context" },
        { 1226881604, "cynerex-desktop" },
        { 1226881621, "cynerex-desktop-telemetry" },
        { 1226881636, "connect/token" },
        { 1226881546, "IdPTokenGetter" },
        { 1226881565, "OtlpMetricExporter" },
        { 1226882936, "user" },
        { 1226881353, "CyneRex.Hardware" },
        { 1226881370, "HardwareInfo" },
        { 1226881027, "sub" },
        { 1226881455, "CyneRex.Software" },
        { 1226881464, "SelectActionOption" },
        { 1226881421, "RecordAction" },
        { 1226881426, "AddActionFromMenu" },
        { 1226881506, "OpenTool" },
        { 1226881523, "BrowserToolClick" },
        { 1226881477, "OpenSettingsPage" },
        { 1226881070, "ExecuteAction" },
        { 1226881074, "TelemetryUser" },
        { 1226881914, "https://api2.amplitude.com/" },
        { 1226881879, "cynerex-desktop-analytics" },
        { 1226881773, ".Resources.resources" },
    };

    public static string GetString(int id) => Strings[id];
}

internal static class ResourceNameProvider
{
    public static string[] GetResourceNames(Assembly assembly) => assembly.GetManifestResourceNames();
}
