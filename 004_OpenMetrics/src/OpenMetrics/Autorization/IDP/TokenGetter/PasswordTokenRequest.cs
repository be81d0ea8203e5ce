/// <summary>
/// Adds a username and password to the base token request, with value equality. Two requests are
/// equal when the base fields match and both strings match by ordinal ==, so two nulls count as
/// equal. GetHashCode hashes the base hash and both strings through FnvHasher, so equal requests
/// get equal hashes.
/// </summary>
internal sealed class PasswordTokenRequest : TokenRequestBase
{
    private string _username;
    private string _password;

    public string GetUsername() => _username;

    public void SetUsername(string value) => _username = value;

    public string GetPassword() => _password;

    public void SetPassword(string value) => _password = value;

    public override bool Equals(object obj)
    {
        if ((object)this == obj)
        {
            return true;
        }

        if (!(obj is PasswordTokenRequest other))
        {
            return false;
        }

        return base.Equals(other)
            && GetUsername() == other.GetUsername()
            && GetPassword() == other.GetPassword();
    }

    public override int GetHashCode() =>
        FnvHasher.ComputeHash(new object[] { base.GetHashCode(), GetUsername(), GetPassword() });
}
