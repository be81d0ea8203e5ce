using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
///     Requests tokens from the IdP's token endpoint (OAuth 2.0 form posts) and unpacks the JWT it returns.
/// </summary>
internal sealed class IdPTokenGetter : ITokenProvider
{
    private readonly HttpClient _httpClient;
    private readonly ITokenEndpointResolver _resolver;

    public IdPTokenGetter(HttpClient httpClient, ITokenEndpointResolver resolver)
    {
        _httpClient = httpClient;
        _resolver = resolver;
    }

    public Task<JwtSecurityToken> RequestTokenAsync(PasswordTokenRequest request, CancellationToken cancellationToken) =>
        PostAsync(request, request.GetGrantType() ?? "password", cancellationToken,
            ("username", request.GetUsername()), ("password", request.GetPassword()));

    public Task<JwtSecurityToken> RequestTokenAsync(ClientTarget request, CancellationToken cancellationToken) =>
        PostAsync(request, request.GetGrantType() ?? "client_credentials", cancellationToken);

    public Task<JwtSecurityToken> RequestUserTokenAsync(ClientTarget request, string username, string password, string scope, CancellationToken cancellationToken) =>
        PostAsync(request, "password", cancellationToken,
            ("username", username), ("password", password), ("scope", scope));

    private async Task<JwtSecurityToken> PostAsync(TokenRequestBase request, string grantType, CancellationToken cancellationToken,
        params (string Name, string Value)[] fields)
    {
        var form = new List<KeyValuePair<string, string>>
        {
            new("grant_type", grantType),
            new("client_id", request.GetClientId()),
            new("client_secret", request.GetClientSecret())
        };
        foreach (var (name, value) in fields)
        {
            if (value != null)
            {
                form.Add(new(name, value));
            }
        }

        using var response = await _httpClient.PostAsync(_resolver.ResolveEndpoint(request), new FormUrlEncodedContent(form), cancellationToken);
        response.EnsureSuccessStatusCode();
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        return new JwtSecurityToken((string)body["access_token"]);
    }
}

/// <summary>
///     The token URL of a request, relative to the IdP's address.
/// </summary>
internal sealed class TokenEndpointResolver : ITokenEndpointResolver
{
    public Uri ResolveEndpoint(TokenRequestBase request) => new Uri(request.GetTokenUrl(), UriKind.RelativeOrAbsolute);
}
