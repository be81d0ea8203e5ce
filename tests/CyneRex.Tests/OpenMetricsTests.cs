using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using CyneRex.OpenMetrics.Autorization;
using CyneRex.OpenMetrics.Metrics;
using CyneRex.OpenMetrics.Otlp;
using CyneRex.Stubs;
using Global;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using OpenMetrics.Meters;
using OpenMetrics.Metrics;
using OpenTelemetry.Metrics;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Meters")]
    public class OpenMetricsTests : IDisposable
    {
        private const string UserKey = UserAuthInfo.RegistryPath + "\\TelemetryUser";
        private readonly IdpStandIn _idp = new IdpStandIn(0, ResourceLoader.GetString(1226881604), ResourceLoader.GetString(1226881621));

        public OpenMetricsTests()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(UserKey))
            {
                key.SetValue("Key", "user-7");
                key.SetValue("Secret", "pw");
            }
            _idp.Users["user7"] = "pw";
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
            _idp.Dispose();
        }

        [Fact]
        public void GetToken_RequestsOnceThenCaches_RefusalCountsErrors()
        {
            var generator = new ServiceCollection().AddOAuth(() => _idp.Url).BuildServiceProvider().GetRequiredService<ITokenGenerator>();
            string token = generator.GetToken().Result;
            Assert.Equal("user7", new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(token).Subject);
            Assert.Equal(token, generator.GetToken().Result);
            Assert.Equal(new[] { "/connect/token password user7" }, _idp.Requests);

            _idp.Users["user7"] = "other";
            var refused = new ServiceCollection().AddOAuth(() => _idp.Url).BuildServiceProvider().GetRequiredService<ITokenGenerator>();
            for (int i = 0; i < 13; i++)
                Assert.Null(refused.GetToken().Result);
            Assert.Equal(1 + 11, _idp.Requests.Count);

            Registry.CurrentUser.DeleteSubKeyTree(UserKey);
            Assert.Null(new ServiceCollection().AddOAuth(() => _idp.Url).BuildServiceProvider().GetRequiredService<ITokenGenerator>().GetToken().Result);
            Assert.Equal(1 + 11, _idp.Requests.Count);
        }

        [Fact]
        public void OtlpMetrics_ReachCollectorWithBearerToken()
        {
            using (var otlp = new OtlpStandIn(0))
            {
                var provider = new ServiceCollection()
                    .AddOAuth(() => _idp.Url).AddOtlpAuth()
                    .AddOtlpMetrics(() => otlp.Url + "v1/metrics", builder => { })
                    .BuildServiceProvider();
                var meterProvider = provider.GetRequiredService<MeterProvider>();
                DiagnosticsSoftwareMetrics.RecordAction.Add(1);
                DiagnosticsHardwareMetrics.HardwareInfo.Add(2);
                Assert.True(meterProvider.ForceFlush(10000));

                var token = provider.GetRequiredService<ITokenGenerator>().GetToken().Result;
                Assert.Contains(("RecordAction", "Bearer " + token), otlp.Received);
                Assert.Contains(("HardwareInfo", "Bearer " + token), otlp.Received);
                meterProvider.Dispose();
            }
        }

        [Fact]
        public void MetricsStaticInfo_UserIdIsStoredTelemetryUser()
        {
            var info = new ServiceCollection().AddMetricsStaticInfo().BuildServiceProvider();
            Assert.Equal("user-7", info.GetRequiredService<IMetricsStaticInfo>().UserId);
            Registry.CurrentUser.DeleteSubKeyTree(UserKey);
            Assert.Null(new ServiceCollection().AddMetricsStaticInfo().BuildServiceProvider().GetRequiredService<IMetricsStaticInfo>().UserId);
        }

        [Fact]
        public void IdpErrorAnswer_GetsStatusOfItsCategory()
        {
            var factory = new ServiceCollection().AddOAuth(() => _idp.Url).BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
            var client = factory.CreateClient(ResourceLoader.GetString(1226881546));
            var form = new Dictionary<string, string> { { "grant_type", "password" } };
            Assert.Equal(HttpStatusCode.Unauthorized, client.PostAsync("connect/token", new FormUrlEncodedContent(form)).Result.StatusCode);
            form["client_id"] = ResourceLoader.GetString(1226881604);
            form["client_secret"] = ResourceLoader.GetString(1226881621);
            var response = client.PostAsync("connect/token", new FormUrlEncodedContent(form)).Result;
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("invalid_grant", response.ReasonPhrase);
            Assert.Equal(HttpStatusCode.NotFound, ErrorCategory.QueueDoesNotExist.ToHttpStatusCode(HttpStatusCode.BadGateway));
        }

        [Fact]
        public void ClaimResolvers_GiveUserInfoOrNull()
        {
            var principal = new ClaimsPrincipal(new ClaimsIdentity(new[]
            {
                new Claim("sub", "42"), new Claim(ClaimTypes.Name, "alice"), new Claim("user", "{\"Id\":\"7\",\"Username\":\"bob\"}")
            }, "test"));
            var byClaim = new ClaimUserResolver().ResolveUser(principal);
            Assert.Equal(("42", "alice"), (byClaim.Id, byClaim.Name));
            var byJson = new JsonClaimUserResolver().ResolveUser(principal);
            Assert.Equal(("7", "bob"), (byJson.Id, byJson.Name));

            var anonymous = new ClaimsPrincipal(new ClaimsIdentity());
            Assert.Null(new ClaimUserResolver().ResolveUser(anonymous).Id);
            Assert.Null(new JsonClaimUserResolver().ResolveUser(anonymous));
        }

        private sealed class RecordingLogger : ILogger
        {
            public readonly List<object> Scopes = new List<object>();
            public readonly List<string> Warnings = new List<string>();

            public IDisposable BeginScope<TState>(TState state)
            {
                object boxed = state;
                Scopes.Add(boxed);
                return new Disposer(() => Scopes.Remove(boxed));
            }

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (logLevel == LogLevel.Warning)
                    Warnings.Add(formatter(state, exception));
            }

            private sealed class Disposer : IDisposable
            {
                private readonly Action _action;
                public Disposer(Action action) => _action = action;
                public void Dispose() => _action();
            }
        }

        [Fact]
        public void LogScopes_CollectIntoCurrentScopeOrOpenLoggerScopes()
        {
            var logger = new RecordingLogger();
            ScopeStore.SetCurrent(null);
            using (logger.BeginNamedScope("Method", "Update"))
            {
                Assert.Equal("Method", Assert.Single(logger.Scopes).ToString()); // the key is the scope's message format
                Assert.Equal(new[] { ResourceLoader.GetString(1226881391) }, logger.Warnings);
            }
            using (logger.BeginScopes(new[] { ("A", (object)1), ("B", (object)2) }))
                Assert.Equal("A,B", string.Join(",", logger.Scopes));
            Assert.Empty(logger.Scopes);

            using (logger.BeginEmptyScope())
            {
                var scope = ScopeStore.GetCurrent();
                Assert.Same(scope, Assert.Single(logger.Scopes));
                logger.BeginScopeWithContext(new[] { ("UserId", (object)7), ("UserId", (object)7), ("Method", (object)"A") }).Dispose();
                logger.BeginNamedScope("Method", "B").Dispose();
                logger.BeginNamedScope("Method", "C").Dispose();
                Assert.Equal(7, scope["UserId"]);
                Assert.Equal(new object[] { "A", "B", "C" }, (List<object>)scope["Method"]);
                Assert.Single(logger.Warnings);
            }
            ScopeStore.SetCurrent(null);
        }
    }
}
