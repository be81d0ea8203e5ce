// Stand-in for the identity provider (IdP) the telemetry gets its token from (not rebuilt here): answers OAuth 2.0
// token requests (password and client_credentials grants) with a JWT signed HS256 by a key of its own, with an
// expiry; a wrong user gets 400 and an error body {"type": "AutorizationError", "message": ...}, a wrong client
// OAuth's own 401 {"error": "invalid_client"}.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace CyneRex.Stubs
{
    public class IdpStandIn : StandInServer
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly byte[] _key = Guid.NewGuid().ToByteArray();

        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public TimeSpan Lifetime = TimeSpan.FromMinutes(10);

        public IdpStandIn(int port, string clientId, string clientSecret) : base(port)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            Requests.Add(request.Url.AbsolutePath + " " + form["grant_type"] + " " + form["username"]);
            Console.WriteLine("idp: {0}", Requests[Requests.Count - 1]);
            string subject = null;
            if (form["client_id"] == _clientId && form["client_secret"] == _clientSecret)
            {
                if (form["grant_type"] == "client_credentials")
                {
                    subject = _clientId;
                }
                else if (form["grant_type"] == "password" && form["username"] != null
                         && Users.TryGetValue(form["username"], out var password) && password == form["password"])
                {
                    subject = form["username"];
                }
            }
            if (subject == null)
            {
                bool client = form["client_id"] == _clientId && form["client_secret"] == _clientSecret;
                response.StatusCode = client ? 400 : 401;
                Write(response, "application/json", Encoding.UTF8.GetBytes(client
                    ? JsonConvert.SerializeObject(new { type = "AutorizationError", message = "invalid_grant" })
                    : "{\"error\":\"invalid_client\"}"));
                return;
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string token = Sign(new Dictionary<string, object>
            {
                { "sub", subject }, { "client_id", _clientId }, { "iat", now }, { "exp", now + (long)Lifetime.TotalSeconds }
            });
            Write(response, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(
                new { access_token = token, token_type = "Bearer", expires_in = (long)Lifetime.TotalSeconds })));
        }

        private string Sign(Dictionary<string, object> payload)
        {
            string header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            string content = header + "." + Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)));
            using (var hmac = new HMACSHA256(_key))
            {
                return content + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(content)));
            }
        }

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
