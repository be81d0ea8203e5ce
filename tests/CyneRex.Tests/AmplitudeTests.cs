using System;
using System.Linq;
using System.Threading;
using CyneRex.OpenMetrics.Amplitude;
using CyneRex.OpenMetrics.Metrics;
using CyneRex.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenMetrics.Meters;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Meters")]
    public class AmplitudeTests
    {
        [Fact]
        public void BatchUploadService_UploadsProducedAndCountedEvents()
        {
            using (var amplitude = new AmplitudeStandIn(0))
            {
                var services = new ServiceCollection().AddMetricsStaticInfo().UseAmplitudeMetricsServices();
                services.AddHttpClient<AmplitudeHttpClient>().ConfigureHttpClient(client => client.BaseAddress = new Uri(amplitude.Url));
                services.Configure<BatchUploadOptions>(options => options.UseIntervalFactor(1));
                using (var provider = services.BuildServiceProvider())
                {
                    var hosted = provider.GetServices<IHostedService>().ToList();
                    hosted.ForEach(service => service.StartAsync(CancellationToken.None).Wait());
                    var sample = new AnalyticsEvent("OpenProject");
                    sample.SetTags(new System.Collections.Generic.Dictionary<string, object> { { "project", "demo" } });
                    provider.GetRequiredService<IAmplitudeProducer>().Produce(sample);
                    DiagnosticsSoftwareMetrics.SettingsPage.Add(1);
                    Assert.Empty(amplitude.Batches);

                    for (int i = 0; i < 50 && amplitude.Batches.Count == 0; i++)
                        Thread.Sleep(100);
                    hosted.ForEach(service => service.StopAsync(CancellationToken.None).Wait());

                    var batch = Assert.Single(amplitude.Batches);
                    Assert.Equal("cynerex-desktop-analytics", (string)batch["api_key"]);
                    Assert.Equal(new[] { "OpenProject", "OpenSettingsPage" }, batch["events"].Select(e => (string)e["event_type"]));
                    Assert.Equal("demo", (string)batch["events"][0]["event_properties"]["project"]);
                    Assert.True((long)batch["events"][0]["time"] > 1700000000000);
                }
            }
        }
    }
}
