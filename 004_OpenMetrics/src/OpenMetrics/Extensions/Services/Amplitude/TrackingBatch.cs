/*
 * Carries an API key, Amplitude events and options, written to JSON under the snake_case keys that
 * Newtonsoft.Json attributes give.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class TrackingBatch
{
    [JsonProperty("api_key")]
    public string ApiKey { get; set; }

    [JsonProperty("events")]
    public IReadOnlyList<AmplitudeEvent> Events { get; set; }

    /// <summary>
    /// Typed as object, so any serializable value is written with its own runtime shape.
    /// </summary>
    [JsonProperty("options")]
    public object Options { get; set; }
}
