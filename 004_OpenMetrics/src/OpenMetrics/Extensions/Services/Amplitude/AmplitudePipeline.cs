using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using NLog;
using OpenMetrics.Meters;
using OpenMetrics.Metrics;

namespace CyneRex.OpenMetrics.Amplitude;

public sealed class AmplitudeOptions
{
    public string ApiKey { get; private set; }

    public void UseApiKey(string apiKey) => ApiKey = apiKey;
}

/// <summary>
///     Working factor: most events in one batch; execution factor: seconds an upload may take;
///     interval factor: seconds between uploads.
/// </summary>
public sealed class BatchUploadOptions
{
    public int WorkingFactor { get; private set; } = 30;

    public int ExecutionFactor { get; private set; } = 120;

    public int IntervalFactor { get; private set; } = 30;

    public void UseWorkingFactor(int value) => WorkingFactor = value;

    public void UseExecutionFactor(int value) => ExecutionFactor = value;

    public void UseIntervalFactor(int value) => IntervalFactor = value;
}

/// <summary>
///     Events waiting for the next upload.
/// </summary>
internal sealed class AmplitudeEventQueue
{
    private readonly ConcurrentQueue<AmplitudeEvent> _events = new();

    public void Enqueue(AmplitudeEvent analyticsEvent) => _events.Enqueue(analyticsEvent);

    public IReadOnlyList<AmplitudeEvent> DequeueBatch(int maxCount)
    {
        var batch = new List<AmplitudeEvent>();
        while (batch.Count < maxCount && _events.TryDequeue(out var analyticsEvent))
        {
            batch.Add(analyticsEvent);
        }
        return batch;
    }
}

internal interface IAmplitudeProducer
{
    void Produce(IMetricSample sample);
}

/// <summary>
///     Turns a metric sample into an event of the telemetry user and queues it.
/// </summary>
internal sealed class AmplitudeProducer : IAmplitudeProducer
{
    private readonly AmplitudeEventQueue _queue;
    private readonly IMetricsStaticInfo _staticInfo;

    public AmplitudeProducer(AmplitudeEventQueue queue, IMetricsStaticInfo staticInfo)
    {
        _queue = queue;
        _staticInfo = staticInfo;
    }

    public void Produce(IMetricSample sample)
    {
        _queue.Enqueue(new AmplitudeEvent
        {
            UserId = _staticInfo.UserId,
            EventType = sample.GetName(),
            Time = sample.GetCount(),
            EventProperties = sample.GetTags(),
            InsertId = Guid.NewGuid().ToString("N")
        });
    }
}

/// <summary>
///     Amplitude's HTTP API (v2).
/// </summary>
public sealed class AmplitudeHttpClient
{
    private readonly HttpClient _httpClient;

    public AmplitudeHttpClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    internal async Task UploadAsync(TrackingBatch batch, CancellationToken cancellationToken)
    {
        var content = new StringContent(JsonConvert.SerializeObject(batch), Encoding.UTF8, "application/json");
        using var response = await _httpClient.PostAsync("2/httpapi", content, cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}

/// <summary>
///     Hands each count recorded on the Software meter to the producer as an analytics event.
/// </summary>
internal sealed class AmplitudeMetricsCollector : IDisposable
{
    private readonly IAmplitudeProducer _producer;
    private MeterListener _listener;

    public AmplitudeMetricsCollector(IAmplitudeProducer producer)
    {
        _producer = producer;
    }

    public void Start()
    {
        _listener = new MeterListener
        {
            InstrumentPublished = (instrument, listener) =>
            {
                if (instrument.Meter == DiagnosticsSoftwareMetrics.Meter)
                {
                    listener.EnableMeasurementEvents(instrument);
                }
            }
        };
        _listener.SetMeasurementEventCallback<long>((instrument, value, tags, state) =>
        {
            var properties = new Dictionary<string, object>();
            foreach (var tag in tags)
            {
                properties[tag.Key] = tag.Value;
            }
            var sample = new AnalyticsEvent(instrument.Name);
            sample.SetTags(properties);
            _producer.Produce(sample);
        });
        _listener.Start();
    }

    public void Dispose() => _listener?.Dispose();
}

/// <summary>
///     Uploads the queued events as batches at the interval of its options.
/// </summary>
internal sealed class BatchUploadService : IHostedService
{
    private static readonly Logger _log = LogManager.GetCurrentClassLogger();

    private readonly AmplitudeEventQueue _queue;
    private readonly AmplitudeHttpClient _client;
    private readonly AmplitudeMetricsCollector _collector;
    private readonly AmplitudeOptions _amplitudeOptions;
    private readonly BatchUploadOptions _options;
    private CancellationTokenSource _stopping;
    private Task _worker;

    public BatchUploadService(AmplitudeEventQueue queue, AmplitudeHttpClient client, AmplitudeMetricsCollector collector,
        IOptions<AmplitudeOptions> amplitudeOptions, IOptions<BatchUploadOptions> options)
    {
        _queue = queue;
        _client = client;
        _collector = collector;
        _amplitudeOptions = amplitudeOptions.Value;
        _options = options.Value;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _collector.Start();
        _stopping = new CancellationTokenSource();
        _worker = Task.Run(() => RunAsync(_stopping.Token));
        return Task.CompletedTask;
    }

    private async Task RunAsync(CancellationToken stopping)
    {
        while (!stopping.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(_options.IntervalFactor), stopping);
            }
            catch (OperationCanceledException)
            {
            }
            await UploadAsync();
        }
    }

    private async Task UploadAsync()
    {
        IReadOnlyList<AmplitudeEvent> events;
        while ((events = _queue.DequeueBatch(_options.WorkingFactor)).Count > 0)
        {
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(_options.ExecutionFactor));
                await _client.UploadAsync(new TrackingBatch { ApiKey = _amplitudeOptions.ApiKey, Events = events }, timeout.Token);
            }
            catch (Exception e)
            {
                _log.Error(e, $"Amplitude upload of {events.Count} events failed");
                return;
            }
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _collector.Dispose();
        _stopping?.Cancel();
        if (_worker != null)
        {
            await _worker;
        }
    }
}
