/// <summary>
///     Holds an optional key and an associated value.
/// </summary>
internal sealed class AuthPair
{
    private readonly string? _key;

    private readonly string _value;

    public AuthPair(string? key, string value)
    {
        // Only an empty key becomes null; null stays null, so both leave Key out of the JSON.
        _key = key != string.Empty ? key : null;
        _value = value;
    }

    /// <summary>
    ///     Gets the optional key; an empty key is stored as <c>null</c> and omitted from JSON.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string? Key => _key;

    public string GetValue()
    {
        return _value;
    }
}
