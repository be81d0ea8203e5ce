/// <summary>
/// Carries a client id, client secret, grant type and token URL as mutable fields with get/set
/// pairs. The URL starts from a ResourceLoader string and the other three start null. Equals
/// compares all four strings with ==, so matching nulls count as equal. GetHashCode passes the same
/// four values to FnvHasher, keeping equal requests on equal hashes. PasswordTokenRequest builds on
/// both by calling these base versions first.
/// </summary>
internal abstract class TokenRequestBase
{
    private string _clientId;
    private string _clientSecret;
    private string _grantType;
    private string _tokenUrl = ResourceLoader.GetString(1226881636);

    protected TokenRequestBase()
    {
    }

    public string GetClientId() => _clientId;

    public void SetClientId(string value) => _clientId = value;

    public string GetClientSecret() => _clientSecret;

    public void SetClientSecret(string value) => _clientSecret = value;

    public string GetGrantType() => _grantType;

    public void SetGrantType(string value) => _grantType = value;

    public string GetTokenUrl() => _tokenUrl;

    public void SetTokenUrl(string value) => _tokenUrl = value;

    public override bool Equals(object obj)
    {
        if ((object)this == obj)
        {
            return true;
        }

        if (!(obj is TokenRequestBase other))
        {
            return false;
        }

        return GetClientId() == other.GetClientId()
            && GetClientSecret() == other.GetClientSecret()
            && GetGrantType() == other.GetGrantType()
            && GetTokenUrl() == other.GetTokenUrl();
    }

    public override int GetHashCode() =>
        FnvHasher.ComputeHash(new object[] { GetClientId(), GetClientSecret(), GetGrantType(), GetTokenUrl() });
}
