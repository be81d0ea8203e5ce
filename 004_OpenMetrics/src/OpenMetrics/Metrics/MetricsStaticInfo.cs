/*
 * Reads a user id once, in the constructor, via Global.UserAuthInfo. When that lookup returns
 * false, UserId stays null for the object's lifetime.
 */
namespace OpenMetrics.Metrics;

public interface IMetricsStaticInfo
{
    string UserId { get; }
}

public class MetricsStaticInfo : IMetricsStaticInfo
{
    private readonly string _userId;

    public MetricsStaticInfo()
    {
        if (Global.UserAuthInfo.GetAuthInfoFromRegistry(ResourceLoader.GetString(1226881074), out string userId, out _))
        {
            _userId = userId;
        }
    }

    public string UserId => _userId;
}
