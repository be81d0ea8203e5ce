/*
 * An event sample carrying a name, its creation time and optional tags, read through the sample
 * getters.
 */
using System;
using System.Collections.Generic;

internal sealed class AnalyticsEvent : IMetricSample
{
    private readonly string name;
    private readonly long timestamp;
    /// <summary>
    /// Null until SetTags is called.
    /// </summary>
    private IReadOnlyDictionary<string, object> tags;

    public AnalyticsEvent(string name)
    {
        this.name = name;
        // Captured once, as UTC Unix milliseconds.
        timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public string GetName() => name;

    /// <summary>
    /// Returns the creation timestamp taken in the constructor.
    /// </summary>
    public long GetCount() => timestamp;

    public IReadOnlyDictionary<string, object> GetTags() => tags;

    public void SetTags(IReadOnlyDictionary<string, object> value) => tags = value;
}
