namespace CyneRex.InterfacesLibrary.Enums.Http
{
    /// <summary>
    /// Which HTTP client performs a request: the integrated one (Chilkat) or the custom one (ZennoLib, HttpClient).
    /// </summary>
    public enum HttpClientSettings
    {
        Default = 0,
        ForceIntegratedClient = 1,
        ForceCustomClient = 2
    }
}
