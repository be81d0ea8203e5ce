/// <summary>
///     A client of the IdP (client id and secret, token endpoint) for the client-credentials and user-token requests.
/// </summary>
internal sealed class ClientTarget : TokenRequestBase
{
}
