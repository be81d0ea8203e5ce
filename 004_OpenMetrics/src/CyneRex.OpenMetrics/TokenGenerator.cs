/*
 * Obtains bearer tokens with a password-grant request that is built once from registry credentials
 * and resource strings. Each token is cached in IMemoryCache under a single key until 30 seconds
 * before it expires. On a cache miss, GetToken requests a new token. The first response that
 * carries a matching claim has that value padded and encrypted with ProtectedMemory, and
 * GetTokenModelSnapshot then uses it as the username. Failures are logged and counted, and
 * GetToken returns null when credentials are missing or after more than ten consecutive failures.
 */
using Microsoft.Extensions.Caching.Memory;
using NLog;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.OpenMetrics.Autorization;

/// <summary>
/// Requests access tokens from the token endpoint and caches them,
/// refreshing the token 30 seconds before expiry.
/// </summary>
internal sealed class TokenProvider : ITokenGenerator
{
    private readonly PasswordTokenRequest? _model;
    private readonly ITokenProvider _client;
    private readonly IMemoryCache _cache;
    private readonly Logger _logger;
    private int _errorCounter;
    private byte[]? _userCredentialInMemory;

    public TokenProvider(ITokenProvider client, IMemoryCache cache)
    {
        _logger = LogManager.GetCurrentClassLogger();

        // If the lookup fails, the constructor returns early and _model, _client and _cache stay
        // unset. GetToken checks _model first, so it returns null before touching the cache.
        if (!Global.UserAuthInfo.GetAuthInfoFromRegistry("TelemetryUser", out var key, out var secret))
            return;

        var model = new PasswordTokenRequest();
        model.SetClientId(ResourceLoader.GetString(1226881604));
        model.SetClientSecret(ResourceLoader.GetString(1226881621));
        // Dashes are stripped, so "ab-cd" becomes "abcd".
        model.SetUsername(key?.Replace("-", string.Empty));
        model.SetPassword(secret);
        _model = model;

        _client = client;
        _cache = cache;
    }

    public async Task<string> GetToken()
    {
        // The failure limit is checked before the cache, so once it trips, even a still-cached
        // token is not returned.
        if (_errorCounter > 10 || _model == null) return null!;

        if (_cache.TryGetValue("newtoken", out string? token))
        {
            return token!;
        }

        try
        {
            var model = GetTokenModelSnapshot();
            var unpackedToken = await _client.RequestTokenAsync(model, CancellationToken.None);
            token = unpackedToken.RawData;

            var exp = unpackedToken.ValidTo;
            // For example, a token valid until 10:05:30 leaves the cache at 10:05:00.
            var refreshAt = exp.AddSeconds(-30);
            if (_userCredentialInMemory == null)
                ProtectClientId(unpackedToken.Claims.FirstOrDefault(IsClientTokenClaim)?.Value);
            _cache.Set("newtoken", token, (DateTimeOffset)refreshAt);

            _errorCounter = 0;

            return token!;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        // The counter is reset only by a successful request.
        _errorCounter++;
        return null!;
    }

    private PasswordTokenRequest GetTokenModelSnapshot()
    {
        if (_userCredentialInMemory == null)
            return _model!;

        // The buffer is decrypted in place and must be re-protected after the username is copied
        // out.
        ProtectedMemory.Unprotect(_userCredentialInMemory, MemoryProtectionScope.SameLogon);
        var credentials = new PasswordTokenRequest();
        // Strips the zero bytes that ProtectClientId appended as padding.
        credentials.SetUsername(Encoding.UTF8.GetString(_userCredentialInMemory).Trim('\0'));
        credentials.SetPassword(_model!.GetPassword());
        credentials.SetClientSecret(_model.GetClientSecret());
        credentials.SetGrantType(_model.GetGrantType());
        credentials.SetClientId(_model.GetClientId());
        credentials.SetTokenUrl(_model.GetTokenUrl());

        ProtectedMemory.Protect(_userCredentialInMemory, MemoryProtectionScope.SameLogon);

        return credentials;
    }

    private void ProtectClientId(string? clientId)
    {
        if (string.IsNullOrEmpty(clientId))
            return;

        try
        {
            var bytes = Encoding.UTF8.GetBytes(clientId);

            _userCredentialInMemory = bytes;
            // ProtectedMemory needs a multiple of 16 bytes, so a 20-byte value gets -20 & 15 = 12
            // zero bytes of padding, for a size of 32.
            var padding = (-_userCredentialInMemory.Length) & 15;
            var size = _userCredentialInMemory.Length + padding;
            Array.Resize(ref _userCredentialInMemory, size);
            ProtectedMemory.Protect(_userCredentialInMemory, MemoryProtectionScope.SameLogon);
        }
#pragma warning disable CA1031 // Do not catch general exception types, protection
        catch
#pragma warning restore CA1031 // Do not catch general exception types
        {
            // Clearing the buffer makes later snapshots fall back to the original model and lets a
            // later response try again.
            _userCredentialInMemory = null;
        }
    }

    private static bool IsClientTokenClaim(System.Security.Claims.Claim x)
        => x.ValueType == ResourceLoader.GetString(1226881636) ||
          x.Type == ResourceLoader.GetString(1226881636);
}
