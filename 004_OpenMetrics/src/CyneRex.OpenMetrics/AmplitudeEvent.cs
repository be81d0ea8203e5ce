/*
 * Holds one analytics event as flat properties. Each property is mapped by a Newtonsoft.Json
 * attribute to a snake_case JSON field name. The string and dictionary properties may be null.
 * Time and SessionId are longs, so they hold 0 until assigned.
 */
using System.Collections.Generic;

/// <summary>
///     Analytics event payload.
/// </summary>
internal sealed class AmplitudeEvent
{
    [Newtonsoft.Json.JsonProperty("user_id")]
    public string? UserId { get; set; }

    [Newtonsoft.Json.JsonProperty("device_id")]
    public string? DeviceId { get; set; }

    [Newtonsoft.Json.JsonProperty("event_type")]
    public string? EventType { get; set; }

    [Newtonsoft.Json.JsonProperty("time")]
    public long Time { get; set; }

    /// <summary>
    /// Values are typed as object, so each one is serialized according to its runtime type inside a
    /// nested JSON object.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("event_properties")]
    public IReadOnlyDictionary<string, object>? EventProperties { get; set; }

    [Newtonsoft.Json.JsonProperty("user_properties")]
    public IReadOnlyDictionary<string, object>? UserProperties { get; set; }

    [Newtonsoft.Json.JsonProperty("app_version")]
    public string? AppVersion { get; set; }

    [Newtonsoft.Json.JsonProperty("platform")]
    public string? Platform { get; set; }

    [Newtonsoft.Json.JsonProperty("os_name")]
    public string? OsName { get; set; }

    [Newtonsoft.Json.JsonProperty("os_version")]
    public string? OsVersion { get; set; }

    [Newtonsoft.Json.JsonProperty("language")]
    public string? Language { get; set; }

    /// <summary>
    /// The C# name differs from the wire name; the attribute makes the JSON key "ip".
    /// </summary>
    [Newtonsoft.Json.JsonProperty("ip")]
    public string? IpAddress { get; set; }

    /// <summary>
    /// As a non-nullable long, this is 0 whenever no session was set.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("session_id")]
    public long SessionId { get; set; }

    [Newtonsoft.Json.JsonProperty("insert_id")]
    public string? InsertId { get; set; }
}
