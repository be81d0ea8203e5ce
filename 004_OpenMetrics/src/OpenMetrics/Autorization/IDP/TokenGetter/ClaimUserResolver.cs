/*
 * Builds a UserInfo from the subject claim's value, null when that claim is absent, and the
 * identity's name.
 */
using System.Security.Claims;

internal sealed class ClaimUserResolver : IClaimsUserResolver
{
    public UserInfo ResolveUser(ClaimsPrincipal principal)
    {
        var subject = principal.GetSubjectClaim()?.Value;
        return new(subject, principal.Identity.Name);
    }
}

internal static class ClaimsPrincipalExtensions
{
    public static Claim GetSubjectClaim(this ClaimsPrincipal principal) =>
        principal.FindFirst(ResourceLoader.GetString(1226881027));
}
