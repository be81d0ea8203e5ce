using Newtonsoft.Json;
using System.Security.Claims;

internal sealed class JsonClaimUserResolver : IClaimsUserResolver
{
    public UserInfo ResolveUser(ClaimsPrincipal principal)
    {
        string authCookie = principal.FindFirst(ResourceLoader.GetString(1226882936))?.Value;

        if (authCookie == null || string.IsNullOrEmpty(authCookie))
        {
            return null;
        }

        var userInfo = JsonConvert.DeserializeObject<UserClaimPayload>(authCookie);

        return new UserInfo(userInfo.Id, userInfo.Username);
    }

    private sealed class UserClaimPayload
    {
        public string Id { get; set; }

        public string Username { get; set; }
    }
}
