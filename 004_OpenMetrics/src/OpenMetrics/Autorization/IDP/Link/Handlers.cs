using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.OpenMetrics.Autorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
///     Gives an error answer (<see cref="ErrorResponse"/> body that names its type) the HTTP status of its category.
/// </summary>
internal sealed class StatusCodeHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var response = await base.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode && response.Content != null)
        {
            try
            {
                var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                // only a body that names its category; an OAuth error ({"error": ...}) keeps the status that came
                if (body["type"] != null)
                {
                    var error = body.ToObject<ErrorResponse>();
                    response.StatusCode = error.Type.ToHttpStatusCode(response.StatusCode);
                    response.ReasonPhrase = error.Message ?? response.ReasonPhrase;
                }
            }
            catch (JsonException)
            {
            }
        }
        return response;
    }
}

/// <summary>
///     Adds the telemetry user's bearer token to each request.
/// </summary>
internal sealed class AuthTokenHandler : DelegatingHandler
{
    private readonly ITokenGenerator _tokenGenerator;

    public AuthTokenHandler(ITokenGenerator tokenGenerator)
    {
        _tokenGenerator = tokenGenerator;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await _tokenGenerator.GetToken();
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
