/*
 * Declares the authorization contracts and holds no behaviour. They cover resolving a token
 * endpoint from a request and fetching JWTs from a password request, a client target, or a client
 * target with user credentials and scope. They also cover optional values and typed enumerators
 * over them, releasing resources, mapping a ClaimsPrincipal to a UserInfo, and supplying key-value
 * pairs and timestamps.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

internal interface ITokenEndpointResolver
{
    Uri ResolveEndpoint(TokenRequestBase request);
}

internal interface ITokenProvider
{
    Task<JwtSecurityToken> RequestTokenAsync(PasswordTokenRequest request, CancellationToken cancellationToken);
    Task<JwtSecurityToken> RequestTokenAsync(ClientTarget request, CancellationToken cancellationToken);
    Task<JwtSecurityToken> RequestUserTokenAsync(ClientTarget request, string username, string password, string scope, CancellationToken cancellationToken);
}

internal interface IValueSource
{
    IOptionalValue GetOptional();
}

internal interface IValueEnumerable<T> : IValueSource
{
    IValueEnumerator<T> GetEnumerator();
}

internal interface IValueEnumerator<T> : IOptionalValue, IReleasable
{
    /// <summary>
    /// This typed GetValue hides the object-returning GetValue of IOptionalValue, so callers
    /// holding an IOptionalValue reference reach the untyped member instead.
    /// </summary>
    [SpecialName]
    new T GetValue();
}

internal interface IOptionalValue
{
    bool HasValue();
    object GetValue();
    void Reset();
}

internal interface IReleasable
{
    void Release();
}

internal interface IClaimsUserResolver
{
    UserInfo ResolveUser(System.Security.Claims.ClaimsPrincipal principal);
}

internal interface IKeyValueSource
{
	(string, string) GetPair();
}

internal interface ITimestampSource
{
    DateTimeOffset GetTimestamp();
}
