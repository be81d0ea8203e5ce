using System.Threading.Tasks;

namespace CyneRex.OpenMetrics.Autorization;

/// <summary>
///     Gives the current access token of the telemetry user (null when none can be had).
/// </summary>
public interface ITokenGenerator
{
    Task<string> GetToken();
}
