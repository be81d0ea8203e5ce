// Stand-in for the OpenTelemetry collector (not rebuilt here): takes OTLP/HTTP protobuf metric exports at
// /v1/metrics and records the name of each metric that arrives, with the Authorization header of its request.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CyneRex.Stubs
{
    public class OtlpStandIn : StandInServer
    {
        public readonly List<(string Metric, string Authorization)> Received = new List<(string, string)>();

        public OtlpStandIn(int port) : base(port)
        {
        }

        protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            // ExportMetricsServiceRequest.resource_metrics(1) / ResourceMetrics.scope_metrics(2) / ScopeMetrics.metrics(2) / Metric.name(1)
            foreach (var resourceMetrics in Fields(body, 1))
                foreach (var scopeMetrics in Fields(resourceMetrics, 2))
                    foreach (var metric in Fields(scopeMetrics, 2))
                        foreach (var name in Fields(metric, 1))
                        {
                            Received.Add((Encoding.UTF8.GetString(name), request.Headers["Authorization"]));
                            System.Console.WriteLine("otlp: {0} ({1})", Encoding.UTF8.GetString(name), request.Headers["Authorization"]);
                        }
            Write(response, "application/x-protobuf", new byte[0]);
        }

        /// <summary>
        /// The length-delimited fields with the given number of a protobuf message.
        /// </summary>
        private static IEnumerable<byte[]> Fields(byte[] message, int number)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            while (reader.BaseStream.Position < message.Length)
            {
                ulong key = Varint(reader);
                switch (key & 7)
                {
                    case 0:
                        Varint(reader);
                        break;
                    case 1:
                        reader.ReadBytes(8);
                        break;
                    case 5:
                        reader.ReadBytes(4);
                        break;
                    case 2:
                        var data = reader.ReadBytes((int)Varint(reader));
                        if ((int)(key >> 3) == number)
                            yield return data;
                        break;
                    default:
                        throw new InvalidDataException("wire type " + (key & 7));
                }
            }
        }

        private static ulong Varint(BinaryReader reader)
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (ulong)(b & 0x7f) << shift;
                if (b < 0x80)
                    return value;
            }
        }
    }
}
