/*
 * Reads one claim holding JSON, deserializes it into an id and username, and returns them as
 * UserInfo. A missing or empty claim yields null.
 */
using Newtonsoft.Json;
using System.Security.Claims;

internal sealed class JsonClaimUserResolver : IClaimsUserResolver
{
    public UserInfo ResolveUser(ClaimsPrincipal principal)
    {
        string userClaim = principal.FindFirst(ResourceLoader.GetString(1226882936))?.Value;

        if (string.IsNullOrEmpty(userClaim))
        {
            return null;
        }

        var payload = JsonConvert.DeserializeObject<UserClaimPayload>(userClaim);

        return new UserInfo(payload.Id, payload.Username);
    }

    private sealed class UserClaimPayload
    {
        public string Id { get; set; }

        public string Username { get; set; }
    }
}
