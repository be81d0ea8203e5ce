/*
 * Defines a metric sample contract with a name, a count and replaceable tags. It also defines an
 * error body whose three properties serialize through Newtonsoft under the JSON names type,
 * message and additionalData.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

internal interface IMetricSample
{
    string GetName();
    long GetCount();
    IReadOnlyDictionary<string, object> GetTags();
    void SetTags(IReadOnlyDictionary<string, object> tags);
}

internal sealed class ErrorResponse
{
    private ErrorCategory _type;
    private string _message;
    private object _data;

    [JsonProperty("type")]
    public ErrorCategory Type { get => _type; set => _type = value; }
    [JsonProperty("message")]
    public string Message { get => _message; set => _message = value; }
    [JsonProperty("additionalData")]
    public object AdditionalData { get => _data; set => _data = value; }
}
