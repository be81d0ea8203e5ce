using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using FFmpeg.AutoGen;
using CyneRex.CommandCenter;
using CyneRex.Communication.BaseService;
using CyneRex.OpenMetrics.Amplitude;
using CyneRex.OpenMetrics.Autorization;
using CyneRex.OpenMetrics.Metrics;
using CyneRex.ProjectPublications;
using CyneRex.OpenMetrics.Otlp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenMetrics.Meters;
using OpenTelemetry.Metrics;
using ScrCpyLib;
using CyneRex.InterfacesLibrary.Enums.Http;
using Global;
using Global.Browser;
using HttpExecutor;
using Global.SettingsManager;

namespace CyneRex.Example
{
    /// <summary>
    /// One command per public job of the libraries: example COMMAND ARGS...
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (Exception e)
            {
                // a mistake such as a wrong password, a file that is no video or a port that is no number: its message only
                Console.Error.WriteLine("error: {0}", e.GetBaseException().Message);
                return 1;
            }
        }

        private static int Run(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "setting" when args.Length == 4:
                    Console.WriteLine("{0}: {1}", SettingsLocationManager.Instance.BaseLocation,
                        GlobalSettings.Settings.ReadSetting<string>(args[1], args[2], args[3], "(default)"));
                    return 0;
                case "decode" when args.Length == 2:
                    Decode(args[1]);
                    return 0;
                case "instance" when args.Length == 2:
                    Instance(int.Parse(args[1]));
                    return 0;
                case "telemetry" when args.Length == 3:
                    Telemetry(args[1], args[2]);
                    return 0;
                case "amplitude" when args.Length == 2:
                    Amplitude(args[1]);
                    return 0;
                case "download" when args.Length == 2 || args.Length == 3 && args[2] == "custom":
                    var data = new ParseData
                    {
                        TargetAddress = args[1],
                        HttpClientSetting = args.Length == 3 ? HttpClientSettings.ForceCustomClient : HttpClientSettings.ForceIntegratedClient
                    };
                    ResourceExecutorZennoLib.Instance.DownloadDirectly(data, out var result, out _, out var code, out _, out _, out var error);
                    Console.WriteLine("code: {0}{1}", code, string.IsNullOrEmpty(error) ? "" : ", error: " + error);
                    Console.WriteLine(result);
                    return 0;
                case "bots" when args.Length == 4:
                    Bots(args[1], args[2], args[3]);
                    return 0;
                default:
                    Console.Error.WriteLine("usage: example setting SECTION GROUP KEY | decode FILE | instance PORT | telemetry IDP_URL OTLP_URL | amplitude URL | download URL [custom] | bots URL LOGIN PASSWORD");
                    return 2;
            }
        }

        private static void Telemetry(string idpUrl, string otlpUrl)
        {
            using (var provider = new ServiceCollection()
                       .AddOAuth(() => idpUrl).AddOtlpAuth()
                       .AddOtlpMetrics(() => otlpUrl, builder => { })
                       .BuildServiceProvider())
            {
                var meterProvider = provider.GetRequiredService<MeterProvider>();
                var token = provider.GetRequiredService<ITokenGenerator>().GetToken().Result;
                Console.WriteLine("token: {0}", token ?? "(none: is the telemetry user stored?)");
                DiagnosticsSoftwareMetrics.ExecuteAction.Add(1);
                Console.WriteLine("flushed: {0}", meterProvider.ForceFlush(10000));
            }
        }

        private static void Bots(string url, string login, string password)
        {
            // BotLoader takes the store's address from the settings: point them at a folder that names URL
            var folder = Path.Combine(Path.GetTempPath(), "cynerex-example-settings");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, SettingsStore.FileName), new[] { "[ZennoPoster]", "BotStore.Url=" + url });
            SettingsLocationManager.Instance.BaseLocation = folder;
            GlobalSettings.Settings = new SettingsStore();

            var loader = BotLoader.Instance;
            loader.SetCredentials(login, password);
            var id = loader.CreateBotAsync("Example bot", "example.xmlz", "created by the example").Result;
            Console.WriteLine("CreateBot: {0}", id);
            Console.WriteLine("UploadBotContent: {0}", loader.UploadBotContentAsync(int.Parse(id), "<project name=\"example\"/>", "uploaded by the example").Result);
            foreach (var bot in loader.GetBotsAsync().Result)
                Console.WriteLine("bot {0}: {1} ({2}), {3} bytes, created {4:u}, modified {5:u}, {6}", bot.Id, bot.Name, bot.FileName, bot.Size, bot.Created, bot.Modified, bot.Comment);
        }

        private static void Amplitude(string url)
        {
            var services = new ServiceCollection().AddMetricsStaticInfo().UseAmplitudeMetricsServices();
            services.AddHttpClient<AmplitudeHttpClient>().ConfigureHttpClient(client => client.BaseAddress = new Uri(url));
            services.Configure<BatchUploadOptions>(options => options.UseIntervalFactor(1));
            using (var provider = services.BuildServiceProvider())
            {
                var hosted = provider.GetServices<IHostedService>().ToList();
                hosted.ForEach(service => service.StartAsync(CancellationToken.None).Wait());
                DiagnosticsSoftwareMetrics.ExecuteAction.Add(1);
                Thread.Sleep(1500);
                hosted.ForEach(service => service.StopAsync(CancellationToken.None).Wait());
                Console.WriteLine("recorded ExecuteAction; one batch sent to {0} (the stand-in prints what it received)", url);
            }
        }

        private static void Instance(int port)
        {
            using (var service = new BaseServiceViaCommandCenter(port, ConnectionType.Tcp))
            {
                Console.WriteLine("TestConnection: {0}", service.TestConnection());
                service.CreateForm(1, new Point(0, 0), new Size(320, 240));
                service.CreateForm(2, new Point(0, 0), new Size(160, 120));
                Console.WriteLine("Count: {0}, Contains(1): {1}", service.Count(), service.Contains(1));
                service.ShowServerForm(1, 100, 50);
                Console.WriteLine("GetServerFormLocation(1): {0}", service.GetServerFormLocation(1));
                Console.WriteLine("GetServerFormHandle(1): {0}", service.GetServerFormHandle(1));
                var snapshot = service.GetInstanceSnapshot(1, out var size);
                Console.WriteLine("GetInstanceSnapshot(1): {0}, {1} bytes", size, snapshot?.Length ?? 0);
                service.SetProxy("127.0.0.1:8888");
                service.CloseForm(2);
                Console.WriteLine("after CloseForm(2) Count: {0}", service.Count());
            }
        }

        private static void Decode(string file)
        {
            // FFmpeg's libraries lie beside the program on Windows; elsewhere the system loader finds them
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                ffmpeg.RootPath = string.Empty;
            using (var decoder = new VideoStreamDecoder(file))
            {
                Console.WriteLine("codec: {0}, size: {1}x{2}, pixel format: {3}", decoder.CodecName,
                    decoder.FrameSize.Width, decoder.FrameSize.Height, decoder.PixelFormat);
                foreach (var item in decoder.GetContextInfo())
                    Console.WriteLine("{0}: {1}", item.Key, item.Value);
                var size = new Size(decoder.FrameSize.Width / 2, decoder.FrameSize.Height / 2);
                using (var converter = new VideoFrameConverter(decoder.FrameSize, decoder.PixelFormat, size,
                           AVPixelFormat.AV_PIX_FMT_BGR24))
                {
                    int decoded = 0;
                    var converted = new AVFrame();
                    while (decoder.TryDecodeNextFrame(out var frame))
                    {
                        decoded++;
                        converted = converter.Convert(frame);
                    }
                    Console.Write("frames decoded: {0}, converted to BGR24 {1}x{2}", decoded, size.Width, size.Height);
                    unsafe
                    {
                        if (decoded > 0)
                            Console.Write(", first pixel of the last (B, G, R): {0}, {1}, {2}", converted.data[0][0],
                                converted.data[0][1], converted.data[0][2]);
                    }
                    Console.WriteLine();
                }
            }
        }
    }
}
